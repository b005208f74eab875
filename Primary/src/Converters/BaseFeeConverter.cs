/*
 * Turns a fee description holding ${...} placeholder tokens into display text by swapping each
 * known token for its localized label from Language.Get, for one-way use in a WPF binding. Convert
 * works on the value's ToString form, runs it through a fixed chain of replacements and hands back
 * the finished string, while ConvertBack refuses to run. Tokens outside the chain stay in the text
 * as written.
 */
using Core.Proxy;
using System;
using System.Linq;
using System.Text;
using System.Windows.Data;

namespace Primary.Converters
{
    public class BaseFeeConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null and DBNull, as a bound data-row cell can carry, both give null; any other
            // object, not only a string, is processed through its ToString form.
            if (value != null && value != System.DBNull.Value)
            {
                // Each check replaces every occurrence of its token, and the checks run in this
                // fixed order on the already-replaced text, so a label that itself contained a
                // later token such as ${KG} would be substituted again further down. Example:
                // "${FirstWeight}${CurrencyUnit}/${KG}" becomes the three labels joined the same
                // way.
                if (value.ToString().Contains("${FirstWeight}"))
                {
                    value = value.ToString().Replace("${FirstWeight}", Language.Get("Lang.FirstWeight"));
                }
                if (value.ToString().Contains("${AddWeight}"))
                {
                    value = value.ToString().Replace("${AddWeight}", Language.Get("Lang.AddWeight"));
                }
                if (value.ToString().Contains("${CurrencyUnit}"))
                {
                    value = value.ToString().Replace("${CurrencyUnit}", Language.Get("Lang.CurrencyUnit"));
                }
                if (value.ToString().Contains("${G}"))
                {
                    value = value.ToString().Replace("${G}", Language.Get("Lang.G"));
                }
                if (value.ToString().Contains("${KG}"))
                {
                    value = value.ToString().Replace("${KG}", Language.Get("Lang.KG"));
                }
                if (value.ToString().Contains("${Algorithm1}"))
                {
                    value = value.ToString().Replace("${Algorithm1}", Language.Get("Lang.Algorithm1"));
                }
                if (value.ToString().Contains("${Algorithm2}"))
                {
                    value = value.ToString().Replace("${Algorithm2}", Language.Get("Lang.Algorithm2"));
                }
                if (value.ToString().Contains("${Algorithm3}"))
                {
                    value = value.ToString().Replace("${Algorithm3}", Language.Get("Lang.Algorithm3"));
                }
                if (value.ToString().Contains("${Algorithm4}"))
                {
                    value = value.ToString().Replace("${Algorithm4}", Language.Get("Lang.Algorithm4"));
                }
                if (value.ToString().Contains("${Discount}"))
                {
                    value = value.ToString().Replace("${Discount}", Language.Get("Lang.Discount"));
                }


                // This token takes its text from the Lang.AdditionalPrice key, not a key named
                // after the token.
                if (value.ToString().Contains("${ExtraFee}"))
                {
                    value = value.ToString().Replace("${ExtraFee}", Language.Get("Lang.AdditionalPrice"));
                }
                if (value.ToString().Contains("${FuelFee}"))
                {
                    value = value.ToString().Replace("${FuelFee}", Language.Get("Lang.FuelFee"));
                }
                if (value.ToString().Contains("${CustomsFee}"))
                {
                    value = value.ToString().Replace("${CustomsFee}", Language.Get("Lang.CustomsFee"));
                }
                if (value.ToString().Contains("${PickFee}"))
                {
                    value = value.ToString().Replace("${PickFee}", Language.Get("Lang.PickFee"));
                }
                if (value.ToString().Contains("${ShipFee}"))
                {
                    value = value.ToString().Replace("${ShipFee}", Language.Get("Lang.ShipFee"));
                }
                if (value.ToString().Contains("${PackFee}"))
                {
                    value = value.ToString().Replace("${PackFee}", Language.Get("Lang.PackFee"));
                }
                if (value.ToString().Contains("${CheckFee}"))
                {
                    value = value.ToString().Replace("${CheckFee}", Language.Get("Lang.CheckFee"));
                }
                if (value.ToString().Contains("${OtherFee}"))
                {
                    value = value.ToString().Replace("${OtherFee}", Language.Get("Lang.OtherFee"));
                }
                
                // A non-string value with no tokens still comes back as a string, not as the
                // original object.
                return value.ToString();
            }
            return null;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter only works one way; a TwoWay binding that pushes text back raises an
            // exception here.
            throw new Exception();
        }

       
    }
}
