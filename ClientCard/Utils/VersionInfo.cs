using Microsoft.Win32;

namespace ClientCard.Utils
{
    /// <summary>
    /// Структура, описывающая версию приложения и данных в терминах разрабочтика
    /// </summary>
    public struct VersionInfo
    {
        /// <summary>
        /// Версия актуального приложения
        /// </summary>
        public string AppVersion { get; set; }
        
        /// <summary>
        /// Хэш данных
        /// </summary>
        public long DataHash { get; set; }

        /// <summary>
        /// Создает структуру с заданными параметрами
        /// </summary>
        /// <param name="app">Версия приложения</param>
        /// <param name="dataHash">Хэш данных</param>
        public VersionInfo(string app, long dataHash)
            : this()
        {
            // The : this() call zero-initialises the backing fields, which older C# requires
            // before auto-properties are set in a struct constructor.
            AppVersion = app;
            DataHash = dataHash;
        }
    }
}
