/*
 * Maps a tracking result word to a symbol for display and back again.
 */
using System;
using System.Windows.Data;

namespace Primary.Converters
{
    public class TrackResultConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // Matching ignores case, so "Success" and "SUCCESS" both show ✔; any other word
                // becomes an empty string while null passes through unchanged.
                var tmp = value.ToString().ToLower();

                if (tmp.Equals("success"))
                {
                    return "✔";
                }
                else if (tmp.Equals("notfound"))
                {
                    return "○";
                }
                else if (tmp.Equals("error"))
                {
                    return "✘";
                }
                else
                {
                    return "";
                }
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // The reverse match is exact and yields the lower-case word, so a round trip of
                // "Success" returns "success"; an unknown symbol gives an empty string.
                var tmp = value.ToString();

                if (tmp.Equals("✔"))
                {
                    return "success";
                }
                else if (tmp.Equals("○"))
                {
                    return "notfound";
                }
                else if (tmp.Equals("✘"))
                {
                    return "error";
                }
                else
                {
                    return "";
                }
            }
            return value;
        }
    }
}
