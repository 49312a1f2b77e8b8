/*
 * Maps a message send status to visibility for something that should appear only on failure.
 * UnSuccessed gives Visible. Every other status, a null value and any value that is not a
 * SendStatus give Collapsed, so the element takes no layout space.
 */
using System;
using System.Windows.Data;

namespace renrovia
{
    public class SendStatusConvertVisibility : IValueConverter
    {
        #region IValueConverter 成员

        /// <summary>
        /// A bound value that cannot be unboxed as SendStatus lands in the catch and hides the
        /// element rather than failing the binding.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            if (value == null)
            {
                return System.Windows.Visibility.Collapsed;
            }

            try
            {
                MessageData.SendStatus status = (MessageData.SendStatus)value;
                switch (status)
                {
                    case MessageData.SendStatus.UnSuccessed:
                        return System.Windows.Visibility.Visible;
                    default:
                        return System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception)
            {
                return System.Windows.Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
