using System;
using System.Linq;
using System.Globalization;
using System.Windows.Data;
using System.Collections.Generic;
using Utils = ClientCard.Utils;

namespace ClientCard.ViewModels
{
    /// <summary>
    /// Конвертер из перечня Id-категорий в перечень названий категорий
    /// </summary>
    public class CategoriesToNamesConverter : IValueConverter
    {
        /// <summary>
        /// ОП:
        /// Конвертация
        /// </summary>
        /// <param name="value">Перечень Id категорий</param>
        /// <param name="targetType">Не задействовано</param>
        /// <param name="parameter">Не задействовано</param>
        /// <param name="culture">Не задействовано</param>
        /// <returns>Строка с названиями разделов, разделёнными запятой</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            List<string> categoryNames = new List<string>();
            // Until the category list is loaded, the result is an empty string rather than an
            // error.
            if (Utils.References.Categories != null)
            {
                // The binding value must be a List<int>. Any other collection type gives null
                // here.
                List<int> ids = value as List<int>;
                // Names follow the order of ids. A repeated id yields its name twice, and the
                // first match wins if categories share an Id.
                IEnumerable<Utils.ListItem> categories = ids.Select(it => Utils.References.Categories.FirstOrDefault(c => c.Id == it));
                // Ids with no matching category are dropped silently, so an all-unknown list gives
                // "".
                categoryNames = categories
                    .Where(it => it != null)
                    .Select(it => it.Name)
                    .ToList();
            }
            return string.Join(", ", categoryNames);
        }
        
        /// <summary>
        /// Не задействовано
        /// </summary>
        /// <param name="value">Не задействовано</param>
        /// <param name="targetType">Не задействовано</param>
        /// <param name="parameter">Не задействовано</param>
        /// <param name="culture">Не задействовано</param>
        /// <returns>Не задействовано</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The text is display-only. Edits in the target never reach the source.
            return Binding.DoNothing;
        }
    }
}
