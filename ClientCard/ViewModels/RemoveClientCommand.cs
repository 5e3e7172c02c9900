using System;
using System.Windows.Input;
using System.Windows;
using System.Collections.ObjectModel;
using Client = CardFileFormat.Client;

namespace ClientCard.ViewModels
{
    /// <summary>
    /// Команда удаления клиента
    /// </summary>
    public class RemoveClientCommand : ICommand
    {
        /// <summary>
        /// Событие изменения состояния способности удаления
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Событие обработки удаления клиента
        /// </summary>
        public event EventHandler<ClientRemoveEventArgs> ClientRemove;

        private ObservableCollection<Client> allClients;

        /// <summary>
        /// ОП:
        /// Можно ли в настоящий момент удалить этот клиент
        /// </summary>
        /// <param name="parameter">Объект заявки ТОО</param>
        /// <returns>true - можно, false - нет</returns>
        public bool CanExecute(object parameter)
        {
            return allClients.Count > 1;
        }

        /// <summary>
        /// ОП:
        /// Удаление заявки клиента
        /// </summary>
        /// <param name="parameter">Объект заявки ТОО</param>
        public void Execute(object parameter)
        {
            Client toRemove = parameter as Client;
            if (ClientRemove != null)
            {
                ClientRemove(this, new ClientRemoveEventArgs(toRemove));
            }
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="clients">Список клиентов в виде</param>
        public RemoveClientCommand(ObservableCollection<Client> clients)
        {
            allClients = clients;
        }
    }
}
