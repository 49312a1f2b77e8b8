/*
 * Inverse of MessageTypeConvertHeight: the SystemNotify and StatusNotify message types get
 * Double.NaN, meaning automatic height, and all other types get 0. An element bound with it
 * therefore shows only for notices.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace renrovia
{
    public class MessageTypeReverseConvertHeight : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            double height = 0;
            // A null value returns NaN, while a value that cannot be cast returns 0, so the two
            // fallbacks differ.
            if (value == null)
            {
                return Double.NaN;
            }
            try
            {
                MessageData.ClientMessageType type = (MessageData.ClientMessageType)value;
                if (type == MessageData.ClientMessageType.SystemNotify || type == MessageData.ClientMessageType.StatusNotify)
                {
                    height = Double.NaN;
                }
            }
            catch (Exception ex)
            {
                return 0;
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
