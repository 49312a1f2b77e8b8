/*
 * Turns a bound account string into an avatar image. Any text from the first "@" on is cut off,
 * the rest is looked up with Global.SQLiteClient.GetAvater, and a non-empty result is loaded
 * through Global.AvaterManager.GetBitmap. A null value, an empty lookup result or any exception
 * falls back to Global.AvaterManager.GetDefaultAvater().
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace renrovia
{
    public class AccountConvertAvater : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            ImageSource imageSource = null;
            if (value == null)
            {
                return Global.AvaterManager.GetDefaultAvater();
            }
            try
            {
                string account = (string)value;
                if (account.IndexOf("@") >= 0)
                {
                    // For example "alice@host" becomes "alice" before the lookup, while a value
                    // with no "@" is used whole.
                    account = account.Substring(0, account.IndexOf("@"));
                }
                string avater = Global.SQLiteClient.GetAvater(account);
                if (!String.IsNullOrEmpty(avater))
                {
                    imageSource = Global.AvaterManager.GetBitmap(avater);
                }
                else
                {
                    imageSource = Global.AvaterManager.GetDefaultAvater();
                }
            }
            catch (Exception)
            {
                return Global.AvaterManager.GetDefaultAvater();
            }
            return imageSource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
