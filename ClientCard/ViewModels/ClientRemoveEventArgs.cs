using System;

namespace ClientCard.ViewModels
{
    /// <summary>
    /// Аргументы события удаления клиента
    /// </summary>
    public class ClientRemoveEventArgs : EventArgs
    {
        /// <summary>
        /// Удаляемый клиент
        /// </summary>
        public CardFileFormat.Client RemovedClient { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="removedClient">Удаляемый клиент</param>
        public ClientRemoveEventArgs(CardFileFormat.Client removedClient)
        {
            // FillModel finds this client's position with IndexOf on its Clients collection.
            RemovedClient = removedClient;
        }
    }
}
