/*
 * Maps a message's MessageData.SendDirection to a FlowDirection. Incoming messages lay out left to
 * right and outgoing ones right to left, which mirrors the bound element's layout. A null value, a
 * value that is not a SendDirection, or any other direction gives LeftToRight.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace renrovia
{
    public class HAligmentConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            FlowDirection result = FlowDirection.LeftToRight;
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
                            result = FlowDirection.LeftToRight;
                        }
                        break;
                    // RightToLeft also reverses the order of children in panels, so a template
                    // laid out for incoming messages appears mirrored for outgoing ones.
                    case MessageData.SendDirection.Outing:
                        {
                            result = FlowDirection.RightToLeft;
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
