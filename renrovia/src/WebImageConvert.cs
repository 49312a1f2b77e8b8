/*
 * Turns a bound avatar URL into an image for display. A non-empty string is loaded as a
 * BitmapImage from that URI. Null, an empty string, a non-string value or a string the Uri
 * constructor rejects all fall back to the default avatar from Global.AvaterManager.
 */
using System;
using System.Windows.Data;

namespace renrovia
{
    /// <summary>
    /// 用于将 从Web服务器下载的用户头像转换成ImageSource类型
    /// </summary>
    public class WebImageConvert : IValueConverter
    {

        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            System.Windows.Media.ImageSource image = null;
            // The null case returns the default avatar before the cast is tried.
            if (value == null)
            {
                return Global.AvaterManager.GetDefaultAvater();
            }
            try
            {
                string url = (string)value;
                if (!string.IsNullOrEmpty(url))
                {
                    // A relative path or malformed text makes the Uri constructor throw, which
                    // lands in the catch and gives the default avatar.
                    image = new System.Windows.Media.Imaging.BitmapImage(new Uri(url));
                }
                else
                {
                    image = Global.AvaterManager.GetDefaultAvater();
                }
            }
            catch (Exception)
            {
                return Global.AvaterManager.GetDefaultAvater();
            }
            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
