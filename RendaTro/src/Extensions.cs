using System;
using System.ComponentModel;

namespace RendaTro
{
    public static class Extensions
    {
        /// <summary>
        /// The name as the server matches it, ignoring case and spaces: "Sales Plan" and
        /// "salesplan" give the same result.
        /// </summary>
        public static string CleanTM1Name(string name)
        {
            return name == null ? null : name.Replace(" ", string.Empty).ToLowerInvariant();
        }

        /// <summary>
        /// The text of the value's Description attribute, or its name when it has none.
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attributes = field == null ? null : (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes != null && attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }
    }
}
