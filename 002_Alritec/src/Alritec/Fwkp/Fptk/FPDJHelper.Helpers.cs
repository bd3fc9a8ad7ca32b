/*
 * Helpers for issuing invoices. Error text is looked up by code, and strings are checked against
 * regex patterns from the resource string table. Decimal amounts given as text are rounded and
 * compared within a tolerance, and a zero tax rate picks a pair of codes from a key. CheckErr
 * chains SetDecimals and Subtract, parsing the text at each step.
 */
using System;
using Alritec.Framework.Plugin.Core.Util;

using System.Text.RegularExpressions;

namespace Alritec.Fwkp.Fptk
{
    public partial class FPDJHelper
    {
        /// <summary>
        /// 错误提示
        /// </summary>
        /// <param name="code">错误码</param>
        /// <param name="paramArray">要代替占位符的部分</param>
        /// <returns>组装好的错误提示字符串</returns>
        public static string GetErrorMessage(string code, string[] paramArray)
        {
            // A null or empty code returns an empty string without consulting MessageManager.
            if (string.IsNullOrEmpty(code))
                return "";
            return MessageManager.GetMessageInfo(code, paramArray);
        }

        internal static bool MatchesPattern(string text)
        {
			
			// A new Regex is built from the table pattern on every call.
			Regex regex=new Regex(ResourceStrings.StringTable.KKhhxK0eFw(50164));
			return regex.IsMatch(text);
        }

        public bool CheckErr(string a, string b, int decimals, string err)
        {
            // Both sides are rounded first, so the tolerance applies to rounded values; the result
            // is true when the absolute difference is at most err.
            string first = SetDecimals(a, decimals);
            string second = SetDecimals(b, decimals);
            decimal difference = System.Math.Abs(decimal.Parse(Subtract(first, second)));
            decimal tolerance = decimal.Parse(err);
            return decimal.Compare(difference, tolerance) <= 0;
        }

        /// <param name="decimals">值客户所需要的位数</param>
        public string SetDecimals(string a, int decimals)
        {
            decimal value = decimal.Parse(a);
            // AwayFromZero turns 1.005 at two places into 1.01, where the default banker's
            // rounding would give 1.00.
            return decimal.Round(value, decimals, System.MidpointRounding.AwayFromZero).ToString(ResourceStrings.StringTable.KKhhxK0eFw(16656) + decimals);
        }

        public string Subtract(string a, string b)
        {
            decimal left = decimal.Parse(a);
            decimal right = decimal.Parse(b);
            return decimal.Subtract(left, right).ToString();
        }

        private void ResolveTaxCodes(string rateText, ref string key, ref string first, ref string second)
        {
            double rate = 100;
            // On a parse failure nothing below runs, and all three ref values stay as passed.
            if (double.TryParse(rateText, out rate))
            {
                // Only an exact zero rate reaches the key lookup, which sets both codes, or leaves
                // them alone when no key matches; any other parsed rate clears the key.
                if (rate == 0)
                {
                    if (key == ResourceStrings.StringTable.KKhhxK0eFw(2720))
                    {
                        first = ResourceStrings.StringTable.KKhhxK0eFw(5020);
                        second = ResourceStrings.StringTable.KKhhxK0eFw(3416);
                    }
                    else if (key == ResourceStrings.StringTable.KKhhxK0eFw(3416))
                    {
                        first = ResourceStrings.StringTable.KKhhxK0eFw(4908);
                        second = ResourceStrings.StringTable.KKhhxK0eFw(3416);
                    }
                    else if (key == ResourceStrings.StringTable.KKhhxK0eFw(6214))
                    {
                        first = ResourceStrings.StringTable.KKhhxK0eFw(4916);
                        second = ResourceStrings.StringTable.KKhhxK0eFw(3416);
                    }
                }
                else
                    key = "";
            }
        }

        private bool IsFlbmDisabled()
        {
            return !FLBM_lock.isFlbm();
        }

        private bool IsValidTaxCode(string taxCode)
        {
            bool matched = Regex.IsMatch(taxCode, ResourceStrings.StringTable.KKhhxK0eFw(50184));
            if (!matched)
                return false;
            // Even after the pattern matches, a code whose second and third characters are both
            // '0' is rejected.
            if (taxCode[1] == '0' && taxCode[2] == '0')
                return false;
            return true;
        }
    }
}
