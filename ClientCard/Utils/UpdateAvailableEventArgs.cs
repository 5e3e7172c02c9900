using System;

namespace ClientCard.Utils
{
    /// <summary>
    /// Аргумент события об обнаружении доступности обновления
    /// </summary>
    public class UpdateAvailableEventArgs : EventArgs
    {
        /// <summary>
        /// Обновление программы возможно
        /// </summary>
        public bool AppUpdateAvailable { get; set; }
        
        /// <summary>
        /// Обновление данных возможно
        /// </summary>
        public bool DataUpdateAvailable { get; set; }

        /// <summary>
        /// Создает экземпляр аргумента
        /// </summary>
        /// <param name="hasData">Признак наличия обновления данных</param>
        /// <param name="hasApp">Признак наличия обновления приложения</param>
        public UpdateAvailableEventArgs(bool hasData, bool hasApp)
        {
            // Parameter order is data first, then application, the reverse of the property order.
            DataUpdateAvailable = hasData;
            AppUpdateAvailable = hasApp;
        }
    }
}
