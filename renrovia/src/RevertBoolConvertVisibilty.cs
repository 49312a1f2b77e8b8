/*
 * Opposite of BoolConvertVisibilty: true collapses the element and false shows it. A null value
 * and a value that is not a bool both show the element.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace renrovia
{
    class RevertBoolConvertVisibilty : IValueConverter
    {


        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            if (value == null)
            {
                return Visibility.Visible; ;
            }
            try
            {
                bool cansend = (bool)value;
                if (cansend)
                {
                    // This uses Collapsed rather than the Hidden that BoolConvertVisibilty uses,
                    // so the element also gives up its layout space.
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                string s = ex.Message;
                return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
