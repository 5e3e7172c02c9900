using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel;
using ClientCard.Utils;

namespace ClientCard.ViewModels
{
    /// <summary>
    /// Модель представления окна заполнения ТОО
    /// </summary>
    public class FillModel : INotifyPropertyChanged
    {
        // Файл с данными клиентов
        private readonly CardFileFormat.CardFile dataFile;

        /// <summary>
        /// Данные клиентов
        /// </summary>
        public ObservableCollection<CardFileFormat.Client> Clients { get; set; }

        /// <summary>
        /// Ссылка на объект обратных вызовов
        /// </summary>
        public ICallbacks CallbacksTarget { get; set; }

        /// <summary>
        /// Команда сохранения клиентов
        /// </summary>
        public SaveCommand SaveClients { get; set; }

        /// <summary>
        /// Команда удаления клиента
        /// </summary>
        public RemoveClientCommand RemoveClient { get; set; }

        /// <summary>
        /// ОП:
        /// Полностью ли заполнены данные
        /// </summary>
        public bool IsFilled
        {
            // With no clients, All returns true, so an empty list counts as filled.
            get { return Clients.All(c => c.IsFilled); }
        }

        /// <summary>
        /// ОП:
        /// Прогресс заполнения списка ТОО (каждый элемент списка учитывается)
        /// </summary>
        public float FillProgress
        {
            get
            {
                int complete = Clients.Count(c => c.IsFilled);
                // For example, 3 of 4 clients filled gives 0.75. With no clients the result is
                // 0/0, which is NaN.
                return (float)complete / Clients.Count;
            }
        }

        /// <summary>
        /// ОП:
        /// Дата загрузки соответствующего файла или его назначения, если он ещё не существует
        /// </summary>
        public DateTime FileDownloadDate
        {
            // Read through SaveClients, which holds the same data file passed to the constructor.
            get { return SaveClients.DataFile.DownloadDate; }
        }

        // Добавляет слушатель свойств клиентов к общему объекту слушателя
        private void SetFillProgressListener()
        {
            // Only clients present at construction are subscribed. Clients added later do not
            // update the progress.
            foreach (CardFileFormat.Client client in Clients)
            {
                client.PropertyChanged += client_PropertyChanged;
            }
            // Raised so bindings re-read Clients after the handlers are attached.
            NotifyOfChange("Clients");
        }
        
        #region Обработчики событий

        // Обработчик события PropertyChanged для клиентов - одно, так как нас интересует
        // только свойство IsFilled, т.е. заполнена информация или нет
        void client_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other client property changes do not affect progress, so they are ignored.
            if (e.PropertyName == "IsFilled")
            {
                NotifyProgress();
            }
        }

        // Вызывает событие изменения значений прогресса заполнения ТОО
        private void NotifyProgress()
        {
            // Both properties are derived from the clients' IsFilled, so both must be raised
            // together.
            NotifyOfChange("IsFilled");
            NotifyOfChange("FillProgress");
        }

        // Дальнейшая обработка события выбора клиента для удаления
        private void ClientRemove(object sender, ClientRemoveEventArgs e)
        {
            int location = Clients.IndexOf(e.RemovedClient);
            // The callback runs before removal, so the target still sees the client at this index.
            CallbacksTarget.ClientRemovedAtIndex(location);
            Clients.RemoveAt(location);
            
            // Removing a client changes both the count and the filled share, so progress is
            // re-raised.
            NotifyProgress();
        }

        #endregion

        // Уведомляет об изменении указанного свойства
        private void NotifyOfChange(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Событие изменения свойства для уведомления об изменении данных
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Конструктор
        /// </summary>
        public FillModel(CardFileFormat.CardFile dataFile)
        {
            this.dataFile = dataFile;
            Clients = dataFile.Clients;

            // SaveCommand shares this data file, so saving writes the current Clients.
            SaveClients = new SaveCommand()
            {
                DataFile = dataFile
            };
            RemoveClient = new RemoveClientCommand(this.Clients);
            RemoveClient.ClientRemove += ClientRemove;
            
            // Runs last, after Clients is assigned, so it has clients to subscribe to.
            SetFillProgressListener();
        }
    }
}
