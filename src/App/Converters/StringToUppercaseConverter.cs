/*
 * Binding converter that upper-cases any value's string form, passing null through as null;
 * ToUpper uses the current culture, not the culture argument.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dravevio.NextGenAP.App.Converters
{
    public class StringToUppercaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Without this guard, ToString on null would throw.
            if (value == null)
            {
                return null;
            }
            return value.ToString().ToUpper();
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return value;
        }
    }
}
