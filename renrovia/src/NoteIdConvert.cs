/*
 * Shows an element only when the bound string is non-empty: null or empty gives Collapsed, and any
 * other string gives Visible. A value that is not a string makes the cast throw; the message is
 * logged and the starting value, Collapsed, is returned.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace renrovia
{
    public class NoteIdConvert : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility state = Visibility.Collapsed;
            try
            {
                if (String.IsNullOrEmpty((string)value))
                {
                    state = Visibility.Collapsed;
                }
                else
                {
                    state = Visibility.Visible;
                }
            }
            catch(Exception ex)
            {
                Global.log.Error(ex.Message);
            }
            return state;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
