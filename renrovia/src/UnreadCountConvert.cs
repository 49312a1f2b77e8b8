/*
 * Shows an unread count as text when the bound value is a boxed int. For any other value,
 * including null, the unboxing throws and an empty string is returned. A count of 0 still shows
 * "0".
 */
using System;
using System.Windows.Data;

namespace renrovia
{
    public class UnReadCountConvert : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            string tmp = string.Empty;

            try
            {
                // Unboxing requires exactly an int; a boxed long or a string also falls into the
                // catch.
                int count = (int)value;
                tmp = count.ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }

            return tmp;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
