/*
 * Binding converter that hides an element for a zero int count: 0 gives Collapsed, and any other
 * count, even a negative one, gives Visible; ConvertBack passes the value through.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Dravevio.NextGenAP.App.Converters
{
    public class ListToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return (int) value == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return value;
        }
    }
}
