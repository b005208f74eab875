/*
 * Turns an integer flag value into a comma-separated list of localized names for WPF bindings. The
 * value is split into the powers of two whose bits are set. Each power is then looked up as an
 * application resource whose key is built from the binding parameter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Primary.Converters
{
    public class BinaryConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value != null && value != DBNull.Value)
                {
                    // A value that is not numeric makes Convert.ToInt32 throw, which ends in the
                    // message box below.
                    List<int> list = this.ConverValue(Convert.ToInt32(value));
                    if (list != null && list.Count > 0)
                    {
                        string result = "";
                        foreach (int l in list)
                        {
                            result += "," + Application.Current.FindResource("Lang.Enum." + parameter + "." + l);
                        }
                        // Example: value 5 with parameter Status gives keys Lang.Enum.Status.4 and
                        // Lang.Enum.Status.1, joined as "A,B". Substring(1) drops the leading
                        // comma.
                        return result.Substring(1);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // Zero has no set bits, so the raw value comes back unchanged, just as it does after
            // an error.
            return value;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        private List<int> ConverValue(int value)
        {
            string t = Convert.ToString(value, 2);
            List<int> results = new List<int>();
            for (int i = 0; i < t.Length; i++)
            {
                string binary = "";
                if ("1".Equals(t[i].ToString()))
                {
                    binary = "1";
                    // A set bit at position i becomes a 1 followed by one zero per digit after it.
                    // For 5 ("101") this yields 4, then 1, highest power first.
                    for (int j = i + 1; j < t.Length; j++)
                    {
                        binary += "0";
                    }
                }
                if (!string.IsNullOrEmpty(binary))
                {
                    int r = Convert.ToInt32(binary, 2);
                    results.Add(r);
                }
            }
            return results;
        }
    }
}
