using System;
using System.Globalization;
using System.Windows.Media.Imaging;
using System.Windows.Data;

namespace ClientCard.ViewModels
{
    /// <summary>
    /// Конвертер в иконки из библиотеки статуса валидации ТОО
    /// </summary>
    public class BoolToIconConverter : IValueConverter
    {
        private const string IconComplete = "item_complete";
        private const string IconIncomplete = "item_incomplete";
        
        /// <summary>
        /// ОП:
        /// Конвертация
        /// </summary>
        /// <param name="value">Значение завершённости, bool</param>
        /// <param name="targetType">Не задействовано</param>
        /// <param name="parameter">Не задействовано</param>
        /// <param name="culture">Не задействовано</param>
        /// <returns>Иконка статуса заполнения</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value makes this cast throw.
            bool isComplete = (bool)value;
            string icon = isComplete ? IconComplete : IconIncomplete;
            // For example, true gives the relative URI "Icons/item_complete.png", so the icon
            // files must keep these names.
            Uri iconUri = new Uri(string.Format("Icons/{0}.png", icon), UriKind.Relative);
            return new BitmapImage(iconUri);
        }
        
        /// <summary>
        /// Не используется
        /// </summary>
        /// <param name="value">Не задействовано</param>
        /// <param name="targetType">Не задействовано</param>
        /// <param name="parameter">Не задействовано</param>
        /// <param name="culture">Не задействовано</param>
        /// <returns>Всегда броск исключения</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding is expected to be one-way only. A two-way binding would throw here.
            throw new NotImplementedException("Не нужно");
        }
    }
}
