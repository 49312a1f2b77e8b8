/*
 * Cuts a bound string at its first space and keeps only the text before it. A string with no space
 * comes back unchanged. A null or non-string value throws inside the try and is returned as it
 * came in.
 */
using System;
using System.Windows.Data;

namespace renrovia
{
    /// <summary>
    /// 时间过滤器：去掉时间部分，只保留日期
    /// </summary>
    public class TimeStringConvert : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            try
            {
                // If the value is null, the cast succeeds but IndexOf throws, so the catch hands
                // back the original null.
                string tmp = (string)value;
                if (tmp.IndexOf(" ") >= 0)
                    tmp = tmp.Substring(0, tmp.IndexOf(" "));
                return tmp;
            }
            catch (Exception)
            {
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
