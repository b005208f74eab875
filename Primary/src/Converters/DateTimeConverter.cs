/*
 * Formats DateTime values, and strings holding a millisecond Unix timestamp, as text for display,
 * hiding the default date of year 1, and parses text back into a DateTime. The binding's
 * parameter, when a non-blank string, replaces the default format in both directions.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace Primary.Converters
{
    /// <summary>
    /// 当DateTime作为Label的Content时，Content出现1-01-01 00:00:00属于误显示。
    /// 解决方法：写一个转换类，并且在XAML引入
    /// </summary>
    public class DateTimeConverter : IValueConverter
    {

        /// <summary>
        /// Used whenever the binding parameter is null, blank or not a string.
        /// </summary>
        string DefaultFormat = "yyyy-MM-dd HH:mm:ss";

        #region IValueConverter Members

        object IValueConverter.Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            if (value != null && value != System.DBNull.Value && value is DateTime)
            {
                DateTime date = (DateTime)value;
                // Only the date is checked, so any time on 1 January of year 1, such as an unset
                // DateTime, shows as empty.
                if (date.Year == 1 && date.Month == 1 && date.Day == 1)
                    return null;
                return date.ToString(string.IsNullOrWhiteSpace(parameter as string) ? DefaultFormat : parameter as string);
            }
            else if (value is string)
            {
                //转换成int64看是否是unix时间戳
                try
                {
                    // A non-numeric or out-of-range string throws here and lands in the catch,
                    // giving null. Example: "1500" lands one and a half seconds after the epoch
                    // converted to local time.
                    long unixTimeStamp = long.Parse(value.ToString());
                    System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1)); // 当地时区

                    DateTime time = startTime.AddMilliseconds(unixTimeStamp);
                    if (time.Year == 1 && time.Month == 1 && time.Day == 1)
                        return null;

                    return time.ToString(string.IsNullOrWhiteSpace(parameter as string) ? DefaultFormat : parameter as string);
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        object IValueConverter.ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            try
            {
                DateTimeFormatInfo format = new DateTimeFormatInfo();
                format.FullDateTimePattern = string.IsNullOrWhiteSpace(parameter as string) ? DefaultFormat : parameter as string;
                return System.Convert.ToDateTime(value, format);
            }
            catch (Exception)
            {
                // A value that cannot be read as a date goes back to the source as DBNull rather
                // than raising.
                return System.DBNull.Value;
            }
        }

        #endregion
    }
}
