/*
 * Picks a chat bubble's background brush from a message's MessageData.SendDirection. Incoming and
 * outgoing messages each get their own fixed color through Global.GetSolidColorBrush. A null value
 * gives no brush, and a value that cannot be cast to SendDirection gives a white brush.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace renrovia
{
    public class ChatMessageBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            SolidColorBrush brush = null;
            if (value == null)
            {
                return null;
            }
            try
            {
                MessageData.SendDirection direction = (MessageData.SendDirection)value;
                // A SendDirection value outside these two cases leaves brush null, so the binding
                // gets null just as it would for a null input.
                switch (direction)
                {
                    case MessageData.SendDirection.Incoming:
                        {
                            brush = Global.GetSolidColorBrush("#d4edf4");
                        }
                        break;
                    case MessageData.SendDirection.Outing:
                        {
                            brush = Global.GetSolidColorBrush("#e6e6e6");

                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                string s = ex.Message;
                return Global.GetSolidColorBrush("#FFFFFF");
            }
            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            throw new NotImplementedException();
        }

    }
}
