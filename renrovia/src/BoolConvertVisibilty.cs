/*
 * Turns a bound bool into a Visibility. True shows the element, and false hides it while keeping
 * its layout space. A null value collapses it so it takes no space, and a value that is not a bool
 * is treated like false.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace renrovia
{
    public class BoolConvertVisibilty : IValueConverter
    {


        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            if (value == null)
            {
                return Visibility.Collapsed; ;
            }
            try
            {
                bool cansend = (bool)value;
                if (cansend)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                string s = ex.Message;
                // This catch handles a failed unboxing when the bound value is not a bool.
                return Visibility.Hidden;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
