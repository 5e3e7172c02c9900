using System;
using System.Windows.Shell;
using System.Globalization;
using System.Windows.Data;

namespace ClientCard.ViewModels
{
    /// <summary>
    /// Конвертер из bool в значения состояний для шкалы прогресса
    /// на панели задач
    /// </summary>
    public class BoolToStateConverter : IValueConverter
    {
        /// <summary>
        /// ОП:
        /// Конвертация
        /// </summary>
        /// <param name="value">Bool-значение (true -> TaskbarItemProgressState.Normal,
        ///                                    false -> TaskbarItemProgressState.Paused)</param>
        /// <param name="targetType">Не задействовано</param>
        /// <param name="parameter">Не задействовано</param>
        /// <param name="culture">Не задействовано</param>
        /// <returns>Значение состояния шкалы на панели задач</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding source must be a non-null bool. Anything else throws on the cast.
            bool val = (bool)value;
            // False shows the taskbar bar as paused instead of hiding it, so the progress value
            // stays visible.
            return val
                ? TaskbarItemProgressState.Normal
                : TaskbarItemProgressState.Paused;
        }

        /// <summary>
        /// Не используется
        /// </summary>
        /// <param name="value">Не задействовано</param>
        /// <param name="targetType">Не задействовано</param>
        /// <param name="parameter">Не задействовано</param>
        /// <param name="culture">Не задействовано</param>
        /// <returns>Всегда - исключение</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding must be one-way. Writing back throws.
            throw new NotImplementedException("Не нужно");
        }
    }
}
