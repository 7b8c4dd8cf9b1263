/*
 * Binding converter that maps a bound int count to a height, 0 for an empty list and 130
 * otherwise; ConvertBack passes the value through.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dravevio.NextGenAP.App.Converters
{
    public class ListToHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // The value must be a boxed int: 5 gives 130, while 0 gives 0.
            return (int) value == 0 ? 0 : 130;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return value;
        }
    }
}
