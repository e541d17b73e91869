using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace RendaTro
{
    public class MultiBooleanAndVisibilityConverter : System.Windows.Data.IMultiValueConverter
    {
        #region Convert
        /// <summary>
        /// Values that are not bool are ignored, which includes the UnsetValue a binding gives
        /// before it resolves. If every bool is true the result is Visible.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool retVal = true;
            foreach (Object value in values)
            {
                // the values can accidentally be a double
                if (value is bool)
                {
                    // this boolean operator specifies an "and", which means if any of the bools are false, it returns false
                    retVal = retVal && (bool)value;
                }
            }

            // return the visibility
            return (retVal ? Visibility.Visible : Visibility.Collapsed);
        }
        #endregion

        #region ConvertBack
        /// <summary>
        /// This binding only goes one way, from the values to the visibility.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
