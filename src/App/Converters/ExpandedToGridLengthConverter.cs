using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Dravevio.NextGenAP.App.Converters
{
    /// <summary>
    /// Convert the IsExpanded flag so it can be used in a Grid "SharedSizeGroup"
    /// </summary>
    public class ExpandedToGridLengthConverter : IValueConverter
    {
        /// <summary>
        /// Converts isExpanded flag to GridLength
        ///  
        ///  [CONTENT] --> aligned center
        ///  [EMPTY]   --> aligned west
        ///  
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A length of type <see cref="GridLength"/></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool))
                return GridLength.Auto;

            if ((bool)value)
            {
                return new GridLength(1, GridUnitType.Star);
            }
            else
            {
                return GridLength.Auto;
            }
        } // func

        /// <summary>
        /// Returns the value unchanged.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The unchanged value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
        // func
    } // class ExpandedToGridLengthConverter
} // namespace
