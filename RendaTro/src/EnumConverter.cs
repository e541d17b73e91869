/*
 * Converts between enum values and display text for WPF bindings, and can be placed inline in XAML
 * as a markup extension. Convert shows the value's description, and ConvertBack searches the
 * target enum's fields for that text.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Markup;

namespace RendaTro
{
    public class EnumConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (((Enum)value).GetEnumDescription());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return (null);
            }
            else
            {
                // Fields are checked in declaration order, and for each one a Description match is
                // tried before a name match, so the first field matching either way wins. Text
                // that matches no field throws ArgumentException.
                foreach (var field in targetType.GetFields())
                {
                    var attribute = System.Attribute.GetCustomAttribute(field,
                    typeof(System.ComponentModel.DescriptionAttribute))
                    as System.ComponentModel.DescriptionAttribute;
                    if (attribute != null && attribute.Description == value.ToString())
                    {
                        return ((Enum)field.GetValue(null));
                    }
                    else if (field.Name == value.ToString())
                    {
                        return ((Enum)field.GetValue(null));
                    }
                }
                throw new ArgumentException("Not found.", "description");
            }


        }

        /// <summary>
        /// Returns this same instance, so XAML can create the converter in place without declaring
        /// a resource.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return (this);
        }
    }
}
