/*
 * Chooses the small triangle image beside a chat bubble from a message's
 * MessageData.SendDirection. It loads one of two files under Photo/Message, relative to the
 * application's site of origin. Incoming messages get trig.png and outgoing ones trigr.png. A null
 * value, any other direction, or a failed cast or load gives null.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace renrovia
{
    public class ChatMessageLeftBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            BitmapImage bitmapImage = null;
            if (value == null)
            {
                return null;
            }
            try
            {
                MessageData.SendDirection direction = (MessageData.SendDirection)value;
                switch (direction)
                {
                    case MessageData.SendDirection.Incoming:
                        {
                            //Incoming 就是向左的
                            bitmapImage = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/Message/trig.png"));
                        }
                        break;
                    case MessageData.SendDirection.Outing:
                        {
                            bitmapImage = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/Message/trigr.png"));
                        }
                        break;
                }
            }
            catch (Exception)
            {
                // An exception from the cast or from creating the image ends here, so the binding
                // gets no image instead of an error.
                return null;
            }
            return bitmapImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            throw new NotImplementedException();
        }

    }
}
