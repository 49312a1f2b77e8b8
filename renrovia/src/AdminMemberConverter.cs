/*
 * Maps a role string to a localized label from the application resources. "owner" in any letter
 * case becomes the Content_Cancel resource text, "member" becomes Content_Set, and any other role
 * is returned unchanged.
 */
using System;
using System.Windows.Data;

namespace renrovia
{
    public class AdminMemberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            string role = (string)value;
            // A null role or a missing resource throws here, so the error is logged and the role
            // reaches the binding as it was.
            try
            {
                if (role.ToLower().Equals("owner"))
                {
                    role = System.Windows.Application.Current.FindResource("Content_Cancel").ToString();
                }
                else if (role.ToLower().Equals("member"))
                {
                    role = System.Windows.Application.Current.FindResource("Content_Set").ToString();
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("转换异常：" + ex.Message);
            }
            return role;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

    }
}
