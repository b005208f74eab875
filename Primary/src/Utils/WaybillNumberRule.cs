using System.Text.RegularExpressions;

namespace Primary.Utils
{
    /// <summary>
    /// 单号规则: takes the waybill number out of a scanned barcode text that carries more than the
    /// number. Recognised: a USPS barcode, "420" and the 5- or 9-digit ZIP code in front of the
    /// tracking number (92…, 93…, 94…, 95…). Any other text gives an empty result, so the caller
    /// keeps the entry as typed.
    /// </summary>
    public class WaybillNumberRule
    {
        private static readonly Regex Usps = new Regex(@"^420(\d{5}|\d{9})(9[2-5]\d{18,20})$");

        public static string ReturnNo(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return "";
            Match match = Usps.Match(text.Trim());
            return match.Success ? match.Groups[2].Value : "";
        }
    }
}
