/*
 * Shows an element only when the bound role string is exactly "owner" or "admin". The comparison
 * is case-sensitive. Every other value, including null, empty or non-string input, gives Hidden,
 * which keeps the element's layout space but does not draw it.
 */
using System;
using System.Windows.Data;

namespace renrovia
{
    class UserRoleConvertVisibility : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            try
            {
                string v = (string)value;
                if (string.IsNullOrEmpty(v))
                {
                    return System.Windows.Visibility.Hidden;
                }

                // An input such as "Owner" fails this ordinal comparison and gives Hidden.
                if (v == "owner" || v == "admin")
                {
                    return System.Windows.Visibility.Visible;
                }
                else
                {
                    return System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception)
            {
                return System.Windows.Visibility.Hidden;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
