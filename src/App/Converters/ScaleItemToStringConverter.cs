/*
 * Converts a PrintingScale enum value to display text. It uses reflection to find the
 * DescriptionAttribute on the value's enum member, then looks that description up through the
 * localization manager; members without the attribute come back unchanged.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Dravevio.NextGenAP.App.ViewModels.Printing;
using Dravevio.Tools.Common.Localization;

namespace Dravevio.NextGenAP.App.Converters
{
    internal class ScaleItemToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var enumValue = ((PrintingScale) value);
            var type = enumValue.GetType();
            // ToString yields the member name, which GetMember uses to locate the field carrying
            // the attribute.
            var memInfo = type.GetMember(enumValue.ToString());
            var attributes = Attribute.GetCustomAttributes(memInfo[0], typeof (DescriptionAttribute));
            
            if (attributes.Any())
            {           
                {
                    var description = ((DescriptionAttribute) attributes[0]).Description;
                    // The description text serves as the localization key, with this converter
                    // passed along as context.
                    return LocalizationManager.Instance[this, description];
                }
            }
            
            // Members without a Description fall back to the raw enum value.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
