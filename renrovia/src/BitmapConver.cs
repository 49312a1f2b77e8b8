/*
 * Loads an image for a binding from a path or URI string. A non-empty value becomes a new
 * BitmapImage. An empty or null value, a non-string value, or a string that the Uri constructor or
 * the image load rejects all fall back to Global.AvaterManager.GetDefaultAvater().
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace renrovia
{
    public class BitmapConver : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            ImageSource imageSource = null;
            try
            {
                string imagepath = (string)value;
                if (!String.IsNullOrEmpty(imagepath))
                {
                    // new Uri expects an absolute form here, so a relative path such as "a.png"
                    // throws and takes the default-avatar branch.
                    imageSource = new BitmapImage(new Uri(imagepath));
                }
                else
                {
                    imageSource = Global.AvaterManager.GetDefaultAvater();
                }
            }
            catch (Exception ex)
            {
                string s = ex.Message;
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
