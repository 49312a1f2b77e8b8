/*
 * Decides from a message's MessageData.SendStatus whether a status element shows. HasReceived,
 * HasSended, HasRead and None hide it, and any other status shows it. A null value or a failed
 * cast also leaves it visible.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace renrovia
{
    class SendStatusConvertHeight : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            Visibility visibility = Visibility.Visible;
            if (value == null)
            {
                return visibility;
            }
            try
            {
                MessageData.SendStatus status = (MessageData.SendStatus)value;
                if (status == MessageData.SendStatus.HasReceived
                    || status == MessageData.SendStatus.HasSended
                    || status == MessageData.SendStatus.HasRead
                    || status == MessageData.SendStatus.None)
                {
                    // Hidden keeps the element's space, so the message row does not shift when the
                    // status switches between shown and hidden.
                    visibility = Visibility.Hidden;
                }
            }
            catch (Exception)
            {
                return visibility;
            }
            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
