/*
 * The inverse of SendStatusConvertVisibility: an element is shown for every send status except
 * UnSuccessed, which collapses it. A null value or one that is not a SendStatus also yields
 * Visible, so the element stays on screen by default.
 */
using System;
using System.Windows.Data;

namespace renrovia
{
    class SendStatusReverseConvertVisibility : IValueConverter
    {
        #region IValueConverter 成员

        /// <summary>
        /// The null and cast-failure paths both return Visible, the opposite of the non-reverse
        /// converter's defaults.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            if (value == null)
            {
                return System.Windows.Visibility.Visible;
            }

            try
            {
                MessageData.SendStatus status = (MessageData.SendStatus)value;
                switch (status)
                {
                    case MessageData.SendStatus.UnSuccessed:
                        return System.Windows.Visibility.Collapsed;
                    default:
                        return System.Windows.Visibility.Visible;
                }
            }
            catch (Exception)
            {
                return System.Windows.Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
