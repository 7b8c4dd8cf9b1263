/*
 * Binding converter that picks a localized string from a Visibility: Visible selects entry 156,
 * and Collapsed or Hidden select entry 155. The value must be a boxed Visibility; ConvertBack
 * passes it through.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Dravevio.Tools.Common.Localization;

namespace Dravevio.NextGenAP.App.Converters
{
    public class VisibilityToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return ((Visibility) value) != Visibility.Visible ? LocalizationManager.Instance[155] : LocalizationManager.Instance[156];
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return value;
        }
    }
}
