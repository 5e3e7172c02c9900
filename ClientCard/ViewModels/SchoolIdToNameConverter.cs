using System;
using System.Globalization;
using System.Windows.Data;
using System.Linq;
using Utils = ClientCard.Utils;

namespace ClientCard.ViewModels
{
    /// <summary>
    /// Конвертер из Id-школы в её имя
    /// </summary>
    public class SchoolIdToNameConverter : IValueConverter
    {
        /// <summary>
        /// ОП:
        /// Конвертация
        /// </summary>
        /// <param name="value">Id школы</param>
        /// <param name="targetType">Не задействовано</param>
        /// <param name="parameter">Не задействовано</param>
        /// <param name="culture">Не задействовано</param>
        /// <returns>Название школы</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed int. Null or another numeric type throws on the cast.
            int schoolId = (int)value;
            Utils.ListItem finder = null;
            if (Utils.References.Schools != null)
            {
                // If schools share an Id, the first one in the list wins.
                finder = Utils.References.Schools.FirstOrDefault(s => s.Id == schoolId);
            }
            if (finder == null)
            {
                // Both an unloaded school list and an unknown id show as an empty string.
                return string.Empty;
            }
            return finder.Name;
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
            // The school name is display-only, so edits are never written back to the id.
            return Binding.DoNothing;
        }
    }
}
