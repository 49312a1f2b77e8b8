/*
 * Shows an unread badge only for a positive count. Zero, negative counts, null and any value that
 * is not a boxed int all collapse the element, so it takes no layout space.
 */
using System;
using System.Windows.Data;

namespace renrovia
{
    public class UnreadCountConvertVisibility : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            // Starts Visible, and only a positive int leaves it unchanged.
            System.Windows.Visibility visibility = System.Windows.Visibility.Visible;

            try
            {
                int count = (int)value;
                if (count <= 0)
                {
                    visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception)
            {
                visibility = System.Windows.Visibility.Collapsed;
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
