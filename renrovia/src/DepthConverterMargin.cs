/*
 * Turns a tree depth into a left margin for indenting items: 20 units plus 20 per level, with the
 * top, right and bottom margins at zero. A null or non-int value gives the depth-0 margin of 20.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace renrovia
{
    class DepthConverterMargin : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            double initPosition = 20;
            if (value == null)
            {
                return new Thickness(initPosition, 0, 0, 0);
            }
            try
            {
                int depth = (int)value;
                // For example, depth 2 gives 20 + 2 * 20 = 60.
                initPosition = initPosition + depth * 20;
                return new Thickness(initPosition, 0, 0, 0);
            }
            catch (Exception)
            {
                return new Thickness(initPosition, 0, 0, 0);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            throw new NotImplementedException();
        }

        #endregion
    }


}
