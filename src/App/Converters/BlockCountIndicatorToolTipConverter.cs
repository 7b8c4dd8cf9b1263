using Dravevio.NextGenAP.Core.Converters;
using System;
using System.Globalization;
using System.Windows.Data;
using Dravevio.Tools.Common.Localization;
using Resources = Dravevio.NextGenAP.App.Localization.Resources;

namespace Dravevio.NextGenAP.App.Converters
{
    /// <summary>
    /// Block Diagram Overview error toolTip calculation
    /// </summary>
    public class BlockCountIndicatorToolTipConverter : IMultiValueConverter
    {
        #region Methods

        /// <summary>
        /// Formats the values into the configured string.
        /// </summary>
        /// <param name="values">Values to convert.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Represents the tooltip</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Format(LocalizationManager.Instance["Resources", (string)parameter], values);
        }

        /// <summary>
        /// Convert back is not supported.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetTypes">The target types.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <exception cref="NotSupportedException"></exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
