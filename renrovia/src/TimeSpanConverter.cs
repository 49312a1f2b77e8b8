/*
 * Turns a millisecond Unix timestamp into a short relative-time label in Chinese. Convert builds a
 * local DateTime from the epoch plus the offset. DateDiff then takes the absolute gap to now and
 * reports its largest unit, capping at one month.
 */
using System;
using System.Windows.Data;

namespace renrovia
{
    public class TimeSpanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Expects a boxed long; this unboxing is outside any try, so a null or other type
            // throws from the converter.
            long span = (long)value;
            DateTime _localTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            // Multiplies by 10000 because one millisecond is 10,000 ticks of 100 ns; 1500 ms
            // becomes 15,000,000 ticks.
            TimeSpan timespan2 = new TimeSpan(span * 10000);
            DateTime dt = _localTime.Add(timespan2);
            return DateDiff(dt);
        }

        #region 时间函数
        private string DateDiff(DateTime dt)
        {
            string str = string.Empty;
            try
            {
                TimeSpan span = new TimeSpan(dt.Ticks);
                TimeSpan ts2 = new TimeSpan(DateTime.Now.Ticks);
                // Duration() makes the gap absolute, so times in the future also get an "ago"
                // label.
                TimeSpan ts = span.Subtract(ts2).Duration();

                // Differences over 30 days all collapse to the one-month label; exactly 30 days
                // still shows "30天前".
                if (ts.Days > 30)
                {
                    //使用一个月表示时间过长
                    str = "1个月前";
                }
                else
                {
                    // Only the largest non-zero unit is shown: a gap of 2 days 5 hours gives
                    // "2天前", and 3 minutes 40 seconds gives "3分钟前".
                    if (ts.Days > 0)
                    {
                        str = ts.Days + "天前";
                    }
                    else
                    {
                        if (ts.Hours > 0)
                        {
                            str = ts.Hours + "小时前";
                        }
                        else
                        {
                            if (ts.Minutes > 0)
                            {
                                str = ts.Minutes + "分钟前";
                            }
                            else
                            {
                                if (ts.Seconds > 0)
                                {
                                    str = ts.Seconds + "秒钟前";
                                }
                                else
                                {
                                    // Reached for gaps under one second, including identical
                                    // times.
                                    str = "刚刚";
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("计算时间异常：" + ex.Message);
            }
            return str;
        } 
        #endregion

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
