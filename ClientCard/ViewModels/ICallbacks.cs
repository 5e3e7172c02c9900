namespace ClientCard.ViewModels
{
    /// <summary>
    /// Контракт не только обратных вызовов из FillModel
    /// </summary>
    public interface ICallbacks
    {
        /// <summary>
        /// Клиенты были успешно сохранены
        /// </summary>
        void ClientsStored();

        /// <summary>
        /// Данные клиентов полностью заполнены
        /// </summary>
        void ClientsFinished();
        
        /// <summary>
        /// Удалён клиент по указанному индексу
        /// </summary>
        /// <param name="index">Индекс в массиве</param>
        void ClientRemovedAtIndex(int index);
    }
}
