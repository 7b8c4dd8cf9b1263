/*
 * Binding converter that docks at the top when WorkModeConverterHelper.EditTabCanBeUsed accepts
 * the bound work mode and at the left otherwise; ConvertBack returns the value unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using Dravevio.NextGenAP.Controls.Models.Converters;

namespace Dravevio.NextGenAP.App.Converters
{
    public class WorkModeToDockTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return WorkModeConverterHelper.EditTabCanBeUsed(value) ? Dock.Top : Dock.Left;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return value;
        }
    }
}
