/*
 * Validation helpers that show a localized "required" message naming the field and return true
 * when the value is missing, so a true result tells the caller to stop.
 */
using System.Windows;
using Core.Proxy;

namespace Primary.Utils
{
    public static class DataCheck
    {
        public static bool IsNullOrEmpty(string aData,string aMsg)
        {
            if (string.IsNullOrEmpty(aData))
            {
                MessageBox.Show(Language.Get("Lang.Validate.Required",aMsg));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tests only for a null reference and uses the same message key as the string check.
        /// </summary>
        public static bool IsNull(NPOI.SS.Formula.Functions.T aData,string aMsg)
        {
            if (aData == null)
            {
                MessageBox.Show(Language.Get("Lang.Validate.Required",aMsg));
                return true;
            }

            return false;
        }
    }
}
