/*
 * Binding converter that yields a column count from the work mode: 3 when
 * WorkModeConverterHelper.EditTabCanBeUsed accepts the value, otherwise the converter parameter.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Dravevio.NextGenAP.Controls.Models.Converters;

namespace Dravevio.NextGenAP.App.Converters
{
    public class WorkModeToColumnsCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // The parameter is returned as given, so a XAML ConverterParameter arrives as a string
            // unless typed otherwise.
            return !WorkModeConverterHelper.EditTabCanBeUsed(value)
                       ? (object) parameter
                       : 3;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return value;
        }
    }
}
