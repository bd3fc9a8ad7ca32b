/*
 * Provides static helpers that turn text field values into decimals and back, compare and round
 * amounts, and check rates and codes against text entries read through
 * ResourceStrings.TextEntries.Ushn1vyok. The higher-level methods parse their object arguments
 * with ParseDecimal, work through small decimal wrappers, and format the result with ToString. The
 * public tax card checks each create a fresh card through the factory and read its tax code, state
 * info, extended parameters or QYLX info, so nothing is cached between calls. No state is shared
 * between methods.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Alritec.FTaxBase;
using Alritec.Framework.Plugin.Core;
using Alritec.Framework.Plugin.Core.Crypto;
using Alritec.Framework.Plugin.Core.Util;

namespace MakeElectricalInvoice
{
    public class Tool
    {
        /// <summary>
        /// Compares by numeric value, not by text, so "2.50" and "2.5" count as equal; both
        /// arguments must be numeric strings or ParseDecimal throws.
        /// </summary>
        internal static bool AmountsEqual(object first, object second)
        {
            decimal firstValue = ParseDecimal(first);
            return CompareDecimals(firstValue, ParseDecimal(second)) == 0;
        }

        internal static bool IsMatchFirstPattern(object text)
        {
            Regex regex = new Regex(ResourceStrings.TextEntries.Ushn1vyok(12));
            return IsRegexMatch(regex, text);
        }

        internal static bool IsMatchSecondPattern(object text)
        {
            Regex regex = new Regex(ResourceStrings.TextEntries.Ushn1vyok(38));
            return IsRegexMatch(regex, text);
        }

        /// <summary>
        /// The result keeps the larger decimal scale, e.g. "10.00" minus "2.5" gives "7.50".
        /// </summary>
        internal static string SubtractAsText(object first, object second)
        {
            decimal firstValue = ParseDecimal(first);
            decimal secondValue = ParseDecimal(second);
            return SubtractDecimals(firstValue, secondValue).ToString();
        }

        /// <summary>
        /// Rounds half away from zero, e.g. 2.5 times 0.93 is 2.325, which becomes "2.33" at two
        /// digits; digits must lie in 0..28 or decimal.Round throws.
        /// </summary>
        internal static string MultiplyRoundedText(object first, object second, int digits)
        {
            decimal firstValue = ParseDecimal(first);
            decimal secondValue = ParseDecimal(second);
            return RoundDecimal(MultiplyDecimals(firstValue, secondValue), digits, MidpointRounding.AwayFromZero).ToString();
        }

        /// <summary>
        /// The format string is text entry 70 followed by the digit count, so the output has
        /// exactly that many decimal places; a zero divisor throws DivideByZeroException.
        /// </summary>
        internal static string DivideRoundedFormatted(object first, object second, int digits)
        {
            decimal firstValue = ParseDecimal(first);
            decimal secondValue = ParseDecimal(second);
            return RoundDecimal(DivideDecimals(firstValue, secondValue), digits, MidpointRounding.AwayFromZero).ToString(ResourceStrings.TextEntries.Ushn1vyok(70) + digits);
        }

        /// <summary>
        /// Same rounding as DivideRoundedFormatted, but ToString shows the scale the rounded
        /// decimal has, so trailing zeros may not appear.
        /// </summary>
        internal static string DivideRoundedText(object first, object second, int digits)
        {
            decimal firstValue = ParseDecimal(first);
            decimal secondValue = ParseDecimal(second);
            return RoundDecimal(DivideDecimals(firstValue, secondValue), digits, MidpointRounding.AwayFromZero).ToString();
        }

        internal static string AddAsText(object first, object second)
        {
            decimal firstValue = ParseDecimal(first);
            decimal secondValue = ParseDecimal(second);
            return AddDecimals(firstValue, secondValue).ToString();
        }

        /// <summary>
        /// allowEqual selects between a strict greater-than and a greater-or-equal test against the
        /// second amount.
        /// </summary>
        internal static bool IsGreaterThanAmount(object first, object second, bool allowEqual)
        {
            decimal value = ParseDecimal(first);
            bool flag;
            if (!allowEqual)
            {
                decimal limit = ParseDecimal(second);
                flag = CompareDecimals(value, limit) > 0;
            }
            else
            {
                decimal limit = ParseDecimal(second);
                flag = CompareDecimals(value, limit) >= 0;
            }
            return flag;
        }

        internal static string RoundToFormattedText(object text, int digits)
        {
            decimal value = ParseDecimal(text);
            decimal rounded = RoundDecimal(value, digits, MidpointRounding.AwayFromZero);
            return rounded.ToString(ResourceStrings.TextEntries.Ushn1vyok(70) + digits);
        }

        /// <summary>
        /// Returns null when the number cannot fit in width characters or anything throws, for
        /// example on non-numeric text.
        /// </summary>
        internal static string PadToWidth(object text, int width, bool padWithSpaces)
        {
            try
            {
                string s = (string) null;
                // Null or blank input skips parsing and yields either width spaces or an empty
                // string.
                if (text != null && GetTextLength(TrimText(text)) != 0)
                {
                    decimal value = ParseDecimal(text);
                    string stringValue = value.ToString();
                    int length = GetTextLength(stringValue);
                    if (length <= width)
                    {
                        // Spaces are appended after the number, so a short value comes out
                        // left-aligned, e.g. "1.5" at width 5 becomes "1.5" plus two spaces.
                        if (padWithSpaces)
                            s = AppendPadding(AppendText(new StringBuilder(), stringValue), ' ', width - length).ToString();
                        else
                            s = stringValue;
                    }
                    else
                    {
                        int pointIndex = IndexOfChar(stringValue, '.');
                        if (pointIndex >= 0)
                        {
                            // Keeps only as many decimals as fit, e.g. "123.456" at width 5:
                            // length 7, point at 3, so 7 - 4 - 2 = 1 decimal, giving "123.5".
                            int decimals = length - (pointIndex + 1) - (length - width);
                            // A result of -1 means the integer part alone fits once the point is
                            // dropped, e.g. "12345.6" at width 5 rounds to "12346"; below -1 the
                            // integer part itself is too long, e.g. "123456.7" gives -2 and null.
                            if (decimals < -1)
                                return (string) null;
                            decimal rounded = RoundDecimal(value, decimals < 0 ? 0 : decimals, MidpointRounding.AwayFromZero);
                            s = rounded.ToString();
                            if (GetTextLength(s) > width)
                                return (string) null;
                        }
                        else
                            return (string) null;
                    }
                }
                else if (padWithSpaces)
                    s = new string(' ', width);
                else
                    s = string.Empty;
                return s;
            }
            catch (Exception)
            {
                return (string) null;
            }
        }

        /// <summary>
        /// Returns the longest leading substring that matches the pattern from text entry 76,
        /// trying lengths from the full text down to one character; if no prefix matches, the
        /// result is empty.
        /// </summary>
        internal static string TruncateAfterDecimal(object text)
        {
            if (IsNullOrEmptyText(text))
                return string.Empty;
            Regex regex = new Regex(ResourceStrings.TextEntries.Ushn1vyok(76));
            for (int length = GetTextLength(text); length > 0; length--)
            {
                string prefix = (string) SubstringOf(text, 0, length);
                if (IsRegexMatch(regex, prefix))
                    return prefix;
            }
            return string.Empty;
        }

        internal static int ToInt(object value)
        {
            if (value == null || value is DBNull)
                return 0;
            int result = 0;
            int.TryParse((string) TrimText(value.ToString()), out result);
            return result;
        }

        /// <summary>
        /// Negative numbers and values above 65535 fail ushort.TryParse and so also give 0.
        /// </summary>
        internal static ushort ToUShort(object value)
        {
            if (value == null || value is DBNull)
                return 0;
            ushort result = 0;
            ushort.TryParse((string) TrimText(value.ToString()), out result);
            return result;
        }

        internal static double ToDouble(object value)
        {
            if (value == null || value is DBNull)
                return 0.0;
            double result = 0.0;
            double.TryParse((string) TrimText(value.ToString()), out result);
            return result;
        }

        internal static bool ToBool(object value)
        {
            if (value == null || value is DBNull)
                return false;
            bool result = false;
            // The lowered, trimmed text is first checked against three text entries that count as
            // true; anything else falls back to bool.TryParse, which accepts "true" or "false" in
            // any case and gives false otherwise.
            string text = (string) ToLowerText(TrimText(value.ToString()));
            if (TextEquals(text, ResourceStrings.TextEntries.Ushn1vyok(96))
                || TextEquals(text, ResourceStrings.TextEntries.Ushn1vyok(102))
                || TextEquals(text, ResourceStrings.TextEntries.Ushn1vyok(108)))
                return true;
            bool.TryParse((string) TrimText(value.ToString()), out result);
            return result;
        }

        internal static bool IsSupportedTypeCode(int code)
        {
            return code == 0 || code == 2;
        }

        internal static bool IsSupportedRateCode(int code)
        {
            return code == 11 || code == 12 || code == 41 || code == 51;
        }

        /// <summary>
        /// Without checkPattern, any non-null text passes; with it, the text must match the pattern
        /// from text entry 120. A cast or regex exception returns false.
        /// </summary>
        internal static bool IsMatchedByRegex(object text, bool checkPattern = false)
        {
            try
            {
                if (text == null || GetTextLength(text) < 0)
                    return false;
                if (!checkPattern)
                    return true;
                Regex regex = new Regex(ResourceStrings.TextEntries.Ushn1vyok(120));
                return IsRegexMatch(regex, text);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The text is lowered before the ordinal comparison, so matching against the six text
        /// entries is case-insensitive only when those entries are themselves lowercase.
        /// </summary>
        internal static bool IsSpecialCodeText(object text)
        {
            if (text == null || GetTextLength(text) < 0)
                return false;
            text = ToLowerText(text);
            return TextEquals(text, ResourceStrings.TextEntries.Ushn1vyok(108))
                || TextEquals(text, ResourceStrings.TextEntries.Ushn1vyok(96))
                || TextEquals(text, ResourceStrings.TextEntries.Ushn1vyok(102))
                || TextEquals(text, ResourceStrings.TextEntries.Ushn1vyok(158))
                || TextEquals(text, ResourceStrings.TextEntries.Ushn1vyok(164))
                || TextEquals(text, ResourceStrings.TextEntries.Ushn1vyok(170));
        }

        /// <summary>
        /// mode 1 demands a non-empty secondCode and mode 0 an empty one; these two checks run
        /// before anything else, even before an empty rate is accepted.
        /// </summary>
        internal static bool IsValidRateCombination(object rateText, object firstCode, object secondCode, int mode)
        {
            if (TextEquals(secondCode, "") && mode == 1)
                return false;
            if (TextNotEquals(secondCode, "") && mode == 0)
                return false;
            if (rateText == null || TextEquals(rateText, ""))
                return true;

            // Text that fails to parse also becomes 0.0 here, so it takes the zero-rate branch.
            double rate = ToDoubleValue(rateText);
            // For a zero rate, firstCode selects which secondCode is allowed: three firstCode
            // entries each need one specific secondCode in mode 1, and entry 220 accepts an empty
            // secondCode in mode 0 or one containing entry 226 or 238 in mode 1.
            if (rate == 0.0)
            {
                if (TextEquals(firstCode, ResourceStrings.TextEntries.Ushn1vyok(158)))
                    return TextEquals(secondCode, ResourceStrings.TextEntries.Ushn1vyok(184)) && mode == 1;
                if (TextEquals(firstCode, ResourceStrings.TextEntries.Ushn1vyok(102)))
                    return TextEquals(secondCode, ResourceStrings.TextEntries.Ushn1vyok(196)) && mode == 1;
                if (TextEquals(firstCode, ResourceStrings.TextEntries.Ushn1vyok(204)))
                    return TextEquals(secondCode, ResourceStrings.TextEntries.Ushn1vyok(210)) && mode == 1;
                if (TextEquals(firstCode, ResourceStrings.TextEntries.Ushn1vyok(220)))
                {
                    if (TextEquals(secondCode, "") && mode == 0)
                        return true;
                    return (TextContains(secondCode, ResourceStrings.TextEntries.Ushn1vyok(226))
                        || TextContains(secondCode, ResourceStrings.TextEntries.Ushn1vyok(238))) && mode == 1;
                }
                if (TextEquals(secondCode, "") && mode == 1)
                    return false;
                if (TextNotEquals(secondCode, "") && mode == 0)
                    return false;
                // Any other zero-rate firstCode passes unless secondCode contains text entry 250.
                return !TextContains(secondCode, ResourceStrings.TextEntries.Ushn1vyok(250));
            }

            // For non-zero rates, secondCode entry 262 allows only 0.015 in mode 1, and entry 250
            // in mode 1 allows only 0.03, 0.04 or 0.05, compared as exact doubles.
            if (TextEquals(secondCode, ResourceStrings.TextEntries.Ushn1vyok(262)))
                return mode == 1 && rate == 0.015;
            if (TextEquals(secondCode, ResourceStrings.TextEntries.Ushn1vyok(250)) && mode == 1)
                return rate == 0.03 || rate == 0.04 || rate == 0.05;
            // Otherwise a non-empty firstCode fails, and an empty one passes unless secondCode is
            // one of the three codes reserved for zero rates above.
            if (TextNotEquals(firstCode, ""))
                return false;
            return !TextEquals(secondCode, ResourceStrings.TextEntries.Ushn1vyok(196))
                && !TextEquals(secondCode, ResourceStrings.TextEntries.Ushn1vyok(210))
                && !TextEquals(secondCode, ResourceStrings.TextEntries.Ushn1vyok(184));
        }

        /// <summary>
        /// Passes only when the state info CompanyType is 0, the tax code has exactly 15
        /// characters, and its characters at indexes 8 and 9 equal text entries 302 and 308
        /// ignoring case; the length check comes first so that GetCharAt cannot go out of range.
        /// </summary>
        public static bool IsTaxPayerCardValid()
        {
            TaxCard taxCard = (TaxCard) CreateTaxCard();
            string taxCode = (string) GetTaxCode(taxCard);
            if (((TaxStateInfo) GetStateInfo(taxCard)).CompanyType != 0)
                return false;
            if (taxCode == null || GetTextLength(taxCode) != 15)
                return false;
            if (CompareTexts(GetCharAt(taxCode, 8).ToString(), ResourceStrings.TextEntries.Ushn1vyok(302), true) != 0)
                return false;
            return CompareTexts(GetCharAt(taxCode, 9).ToString(), ResourceStrings.TextEntries.Ushn1vyok(308), true) == 0;
        }

        /// <summary>
        /// Reads the extended parameter named by text entry 314 and compares it ordinally with
        /// entry 334.
        /// </summary>
        public static bool IsFlbmTaxCard()
        {
            TaxCard taxCard = (TaxCard) CreateTaxCard();
            return TextEquals(GetExtendedParam(taxCard, ResourceStrings.TextEntries.Ushn1vyok(314)), ResourceStrings.TextEntries.Ushn1vyok(334));
        }

        public static bool IsCesTaxCard()
        {
            TaxCard taxCard = (TaxCard) CreateTaxCard();
            return TextEquals(GetExtendedParam(taxCard, ResourceStrings.TextEntries.Ushn1vyok(346)), ResourceStrings.TextEntries.Ushn1vyok(102));
        }

        /// <summary>
        /// Returns the ISXGM flag from the card's QYLX info.
        /// </summary>
        public static bool IsXgmEnabled()
        {
            TaxCard taxCard = (TaxCard) CreateTaxCard();
            return ((SQXXLIST) GetQylxInfo(taxCard)).ISXGM;
        }

        /// <summary>
        /// Rounds both price times quantity and the given amount to digits, then accepts when their
        /// absolute difference is at most the absolute tolerance, e.g. price 2.5, quantity 3,
        /// amount 7.49, two digits, tolerance 0.01: 7.50 - 7.49 = 0.01, so true.
        /// </summary>
        internal static bool IsAmountWithinTolerance(
          object price,
          object quantity,
          object amount,
          int digits,
          object tolerance)
        {
            decimal priceValue = ParseDecimal(price);
            decimal quantityValue = ParseDecimal(quantity);
            decimal amountValue = RoundDecimal(ParseDecimal(amount), digits, MidpointRounding.AwayFromZero);
            decimal toleranceValue = AbsoluteDecimal(ParseDecimal(tolerance));
            decimal computed = RoundDecimal(MultiplyDecimals(priceValue, quantityValue), digits, MidpointRounding.AwayFromZero);
            decimal difference = AbsoluteDecimal(SubtractDecimals(computed, amountValue));
            return CompareDecimals(difference, toleranceValue) <= 0;
        }

        /// <summary>
        /// Uses the same steps as IsAmountWithinTolerance but returns tolerance minus difference;
        /// in the example there it gives 0.00, and a negative result means the amount is outside
        /// the tolerance.
        /// </summary>
        internal static decimal ComputeAdjustedAmount(
          object price,
          object quantity,
          object amount,
          int digits,
          object tolerance)
        {
            decimal priceValue = ParseDecimal(price);
            decimal quantityValue = ParseDecimal(quantity);
            decimal amountValue = RoundDecimal(ParseDecimal(amount), digits, MidpointRounding.AwayFromZero);
            decimal toleranceValue = AbsoluteDecimal(ParseDecimal(tolerance));
            decimal computed = RoundDecimal(MultiplyDecimals(priceValue, quantityValue), digits, MidpointRounding.AwayFromZero);
            decimal difference = AbsoluteDecimal(SubtractDecimals(computed, amountValue));
            return SubtractDecimals(toleranceValue, difference);
        }

        /// <summary>
        /// Casts to string and calls decimal.Parse with the current culture, so null throws
        /// ArgumentNullException and non-numeric text throws FormatException.
        /// </summary>
        internal static decimal ParseDecimal(object text)
        {
            return decimal.Parse((string) text);
        }

        internal static int CompareDecimals(decimal first, decimal second)
        {
            return decimal.Compare(first, second);
        }

        /// <summary>
        /// The object parameters are cast directly, so a non-Regex or non-string argument throws
        /// InvalidCastException; the same holds for the other object-typed wrappers below.
        /// </summary>
        internal static bool IsRegexMatch(object regex, object text) => ((Regex) regex).IsMatch((string) text);

        internal static decimal MultiplyDecimals(decimal first, decimal second)
        {
            return decimal.Multiply(first, second);
        }

        internal static decimal RoundDecimal(decimal value, int digits, MidpointRounding mode)
        {
            return decimal.Round(value, digits, mode);
        }

        internal static decimal SubtractDecimals(decimal first, decimal second)
        {
            return decimal.Subtract(first, second);
        }

        /// <summary>
        /// A zero divisor throws DivideByZeroException.
        /// </summary>
        internal static decimal DivideDecimals(decimal first, decimal second)
        {
            return decimal.Divide(first, second);
        }

        internal static object ConcatObjects(object first, object second)
        {
            return string.Concat(first, second);
        }

        internal static decimal AddDecimals(decimal first, decimal second)
        {
            return decimal.Add(first, second);
        }

        internal static object TrimText(object text) => ((string) text).Trim();

        internal static int GetTextLength(object text) => ((string) text).Length;

        internal static int IndexOfChar(object text, char value) => ((string) text).IndexOf(value);

        internal static object AppendText(object builder, object text) => ((StringBuilder) builder).Append((string) text);

        internal static object AppendPadding(object builder, char value, int count) => ((StringBuilder) builder).Append(value, count);

        internal static bool IsNullOrEmptyText(object text)
        {
            return string.IsNullOrEmpty((string) text);
        }

        internal static object SubstringOf(object text, int startIndex, int length) => ((string) text).Substring(startIndex, length);

        internal static object ToLowerText(object text) => ((string) text).ToLower();

        /// <summary>
        /// Ordinal equality on the cast strings; two nulls are equal, and a null never equals the
        /// empty string.
        /// </summary>
        internal static bool TextEquals(object first, object second)
        {
            return (string) first == (string) second;
        }

        internal static bool TextNotEquals(object first, object second)
        {
            return (string) first != (string) second;
        }

        internal static double ToDoubleValue(object value)
        {
            return ToDouble(value);
        }

        /// <summary>
        /// Throws NullReferenceException when text is null.
        /// </summary>
        internal static bool TextContains(object text, object value) => ((string) text).Contains((string) value);

        internal static void InitializeArrayFromHandle(object array, RuntimeFieldHandle fieldHandle)
        {
            RuntimeHelpers.InitializeArray((Array) array, fieldHandle);
        }

        /// <summary>
        /// Returns local time, not UTC.
        /// </summary>
        internal static DateTime GetCurrentTime()
        {
            return DateTime.Now;
        }

        internal static TimeSpan SubtractDates(DateTime first, DateTime second)
        {
            return first - second;
        }

        internal static object ToByteArray(object text)
        {
            return ToolUtil.GetBytes((string) text);
        }

        internal static object AesEncryptBytes(object data, object key, object iv)
        {
            return AES_Crypt.Encrypt((byte[]) data, (byte[]) key, (byte[]) iv);
        }

        internal static object FromBase64Bytes(object text)
        {
            return Convert.FromBase64String((string) text);
        }

        internal static object AesDecryptBytes(object data, object key, object iv, object extra)
        {
            return AES_Crypt.Decrypt((byte[]) data, (byte[]) key, (byte[]) iv, (byte[]) extra);
        }

        internal static object BytesToText(object bytes)
        {
            return ToolUtil.GetString((byte[]) bytes);
        }

        internal static object CreateTaxCard()
        {
            return TaxCardFactory.CreateTaxCard();
        }

        internal static object GetTaxCode(object taxCard) => ((TaxCard) taxCard).TaxCode;

        internal static object GetStateInfo(object taxCard) => ((TaxCard) taxCard).StateInfo;

        internal static char GetCharAt(object text, int index) => ((string) text)[index];

        /// <summary>
        /// Uses the current culture for the comparison; ignoreCase true makes "a" and "A" compare
        /// as 0.
        /// </summary>
        internal static int CompareTexts(object first, object second, bool ignoreCase)
        {
            return string.Compare((string) first, (string) second, ignoreCase);
        }

        /// <summary>
        /// Reads a named entry through the TaxCard method GetExtandParams; the misspelled name is
        /// the member's own.
        /// </summary>
        internal static object GetExtendedParam(object taxCard, object name) => ((TaxCard) taxCard).GetExtandParams((string) name);

        internal static object GetQylxInfo(object taxCard) => ((TaxCard) taxCard).QYLX;

        /// <summary>
        /// Used to make both the tolerance and the difference non-negative before they are
        /// compared.
        /// </summary>
        internal static decimal AbsoluteDecimal(decimal value)
        {
            return Math.Abs(value);
        }
    }
}
