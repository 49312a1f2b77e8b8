/*
 * Maps a message's MessageData.SendDirection to a HorizontalAlignment on the side opposite its
 * flow, so incoming messages align right and outgoing ones align left. A null value, a value that
 * cannot be cast, or any other direction gives Stretch.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace renrovia
{
    public class RevertHAligmentConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            // Stretch is the fallback, so an element with an unknown direction fills the available
            // width instead of leaning to either side.
            HorizontalAlignment result = HorizontalAlignment.Stretch;
            if (value == null)
            {
                return result;
            }
            try
            {
                MessageData.SendDirection direction = (MessageData.SendDirection)value;
                switch (direction)
                {
                    case MessageData.SendDirection.Incoming:
                        {
                            result = HorizontalAlignment.Right;
                        }
                        break;
                    case MessageData.SendDirection.Outing:
                        {
                            result = HorizontalAlignment.Left;
                        }
                        break;
                }
            }
            catch (Exception)
            {
                return result;
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
