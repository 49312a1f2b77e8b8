using System;
using System.Windows.Data;
using System.Windows;

namespace renrovia
{
    /// <summary>
    /// Shows the send-status indicator only while the message is pending or failed; the final
    /// states and None hide it but keep its space.
    /// </summary>
    class SendStatusConvertHeight : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            // Any status not listed below, as well as null or unreadable values, leaves the
            // indicator visible.
            Visibility height = Visibility.Visible;
            if (value == null)
            {
                return height;
            }
            try
            {
                MessageData.SendStatus type = (MessageData.SendStatus)value;
                if (type == MessageData.SendStatus.HasReceived
                    || type == MessageData.SendStatus.HasSended
                    || type == MessageData.SendStatus.HasRead
                    || type == MessageData.SendStatus.None)
                {
                    height = Visibility.Hidden;
                }
            }
            catch (Exception)
            {
                return height;
            }
            return height;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
