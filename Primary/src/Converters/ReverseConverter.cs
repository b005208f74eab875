/*
 * Negates a two-state value in a WPF binding. Convert and ConvertBack share identical code, so
 * applying either twice restores the truth value, but the result is always a nullable bool, so an
 * int 1 or the string "true" goes out as false and comes back as true, not as the original type.
 */
using System;
using System.Windows.Data;

namespace Primary.Converters
{
    /// <summary>
    /// Inverts a boolean-like value in both directions. Strings "true"/"false" match
    /// case-insensitively, and 0/1 as int or decimal are accepted too. A bool is inverted
    /// directly. Anything else gives null.
    /// </summary>
    public class ReverseConverter : IValueConverter
    {
        #region IValueConverter 成员
        /// <summary>
        /// 取反转换器[无论什么情况统一转换为bool?]
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, 
          System.Globalization.CultureInfo culture)
        {
            // _value stays null for any type not tested below, such as a long or double, so those
            // give null.
            bool? _value = null;
            int _dt = 1;
            if (value == null)
            {
                return null;
            }

            if (value is bool)
            {
                _value = (bool)value;
            }
            else if (value is string)
            {
                // Only the exact words match after lower-casing; " True " with spaces or "yes"
                // gives null.
                if ((value as string).ToLower().Equals("true"))
                    _value = true;
                else if ((value as string).ToLower().Equals("false"))
                    _value = false;
                else
                    _value = null;
            }
            else if (value is int)
            {
                // Only 0 and 1 count; 2 or -1 gives null rather than being treated as true.
                if (value as int? == 0)
                    _value = false;
                else if (value as int? == 1)
                    _value = true;
                else
                    _value = null;
            }
            else if (value is decimal)
            {
                // Decimals are compared by value against 0 and _dt, the int 1 lifted to decimal,
                // so 1m and 1.00m both mean true while 0.5m gives null.
                if (value as decimal? == 0)
                    _value = false;
                else if (value as decimal? == _dt)
                    _value = true;
                else
                    _value = null;
            }

            // A recognized value comes back negated as a boxed bool; an unrecognized one stays
            // null.
            return (_value == null) ? null : new bool?(!_value.Value);
        }
        /// <summary>
        /// 取反还原
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
          System.Globalization.CultureInfo culture)
        { 
            // Same steps as Convert, so a value written back from a control is negated again
            // before it reaches the source.
            bool? _value = null;
            int _dt = 1;
            if (value == null)
            {
                return null;
            }

            if (value is bool)
            {
                _value = (bool)value;
            }
            else if (value is string)
            {
                if ((value as string).ToLower().Equals("true"))
                    _value = true;
                else if ((value as string).ToLower().Equals("false"))
                    _value = false;
                else
                    _value = null;
            }
            else if (value is int)
            {
                if (value as int? == 0)
                    _value = false;
                else if (value as int? == 1)
                    _value = true;
                else
                    _value = null;

            }
            else if (value is decimal)
            {
                if (value as decimal? == 0)
                    _value = false;
                else if (value as decimal? == _dt)
                    _value = true;
                else
                    _value = null;
            }

            return (_value == null) ? null : new bool?(!_value.Value);
 
        }
        #endregion
    }
}
