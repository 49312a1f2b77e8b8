/*
 * Shows a contact's name for a bound mobile number by asking
 * Global.SQLiteClient.QueryCompanyContactName. A null or empty number gives an empty string, and
 * if the lookup throws, the number itself is shown.
 */
using System;
using System.Windows.Data;

namespace renrovia
{
    public class MobileConvertNickName : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string name = string.Empty;
            // The cast sits before the try, so only errors from the lookup take the fallback.
            string mobile = (string)value;
            try
            {
                if (!String.IsNullOrEmpty(mobile))
                {
                    name = Global.SQLiteClient.QueryCompanyContactName(mobile);
                }
            }
            catch(Exception ex)
            {
                name = mobile;
            }
            return name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
