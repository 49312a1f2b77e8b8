/*
 * Collapses system and status notices in message templates by returning a height of 0 for the
 * SystemNotify and StatusNotify values of MessageData.ClientMessageType. Every other type, a null
 * value and a failed cast give Double.NaN, which WPF treats as automatic height.
 * MessageTypeReverseConvertHeight does the reverse.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace renrovia
{
    public class MessageTypeConvertHeight : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            // NaN is the default, so ordinary message types size to their content.
            double height = Double.NaN;
            if (value == null)
            {
                return Double.NaN;
            }
            try
            {
                MessageData.ClientMessageType type = (MessageData.ClientMessageType)value;
                if (type == MessageData.ClientMessageType.SystemNotify || type == MessageData.ClientMessageType.StatusNotify)
                {
                    height = 0;
                }
            }
            catch (Exception ex)
            {
                return Double.NaN;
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
