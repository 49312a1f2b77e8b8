/*
 * Gives a sent message row a margin based on its send status. Messages whose status is received,
 * sent, read or cannot-send get a 30-unit right margin and no vertical space. Any other status, a
 * null value or a non-status value gets 5 units above and below.
 */
using System;
using System.Windows.Data;

namespace renrovia
{
    class SendStatusConvertMargin : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            // The default margin is used for null, for statuses not listed below and for values
            // that fail the cast.
            System.Windows.Thickness t = new System.Windows.Thickness(0, 5, 0, 5);
            if (value == null)
            {
                return t;
            }
            try
            {
                MessageData.SendStatus status = (MessageData.SendStatus)value;
                // Only these four statuses switch to the right-margin layout.
                if (status == MessageData.SendStatus.HasReceived || status == MessageData.SendStatus.HasSended || status == MessageData.SendStatus.HasRead || status == MessageData.SendStatus.CanNotSend)
                {
                    t = new System.Windows.Thickness(0, 0, 30, 0);
                }
            }
            catch (Exception)
            {
                return t;
            }

            return t;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
