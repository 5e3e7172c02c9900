using System;
using System.Globalization;
using System.Windows.Data;

namespace ClientCard.ViewModels
{
    /// <summary>
    /// Конвертер из чекбоксов в значения перечисления CardFileFormat.Gender (см. Clients.cs)
    /// </summary>
    public class GenderConverter : IValueConverter
    {
        /// <summary>
        /// ОП:
        /// Конвертация
        /// </summary>
        /// <param name="value">Перечисленный тип пола</param>
        /// <param name="targetType">Не задействовано</param>
        /// <param name="parameter">Имя констаны перечисления Gender, строка</param>
        /// <param name="culture">Не задействовано</param>
        /// <returns>Установлен ли флажок</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null gender leaves every checkbox unchecked.
            CardFileFormat.Gender? sourceValue = (CardFileFormat.Gender?)value;
            // The parameter must be the exact, case-sensitive name of a Gender member. Otherwise
            // Enum.Parse throws.
            CardFileFormat.Gender targetValue = (CardFileFormat.Gender)Enum.Parse(typeof(CardFileFormat.Gender), parameter as string);
            return sourceValue.HasValue && sourceValue.Value == targetValue;
        }

        /// <summary>
        /// ОП:
        /// Конвертация
        /// </summary>
        /// <param name="value">Значение выбора пола</param>
        /// <param name="targetType">Не задействовано</param>
        /// <param name="parameter">Имя констаны перечисления Gender, строка</param>
        /// <param name="culture">Не задействовано</param>
        /// <returns>Перечисленный тип пола</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool boolVal = (bool)value;
            var targetValue = (CardFileFormat.Gender)Enum.Parse(typeof(CardFileFormat.Gender), parameter as string);
            // Unchecking returns DoNothing, so the source keeps its value. Only checking a box
            // sets the gender.
            return boolVal
                ? targetValue
                : Binding.DoNothing;
        }
    }
}
