/*
 * Formats numbers with a fixed culture, independent of the thread's current culture. Plain numbers
 * use LanguageHelper's en-US culture. Currency uses a caller-supplied culture, or LanguageHelper's
 * en-US-based culture with the symbol R. Each nullable overload returns null when there is no
 * value and otherwise delegates to the non-nullable overload.
 */
using VELVOLIO.AlviRia.Core;

namespace VELVOLIO.AlviRia.Extensions
{
    public static class NumbericExtensions
    {
        #region Constants

        /// <summary>
        /// Default number of decimal places for ToNumbericString and for the decimal and double
        /// ToCurrencyString overloads.
        /// </summary>
        public const int DefaultDigit = 2;

        #endregion Constants

        #region Methods

        /// <summary>
        /// 數值轉字串(英文格式)
        /// </summary>
        /// <param name="digit">小數點長度,輸入負數時,只回傳值非格式化後字串</param>
        public static string ToNumbericString(this decimal value, int digit = DefaultDigit)
        {
            // "N" adds group separators and rounds to digit decimal places, e.g. 1234.5m with
            // digit 2 gives "1,234.50" and with digit 0 gives "1,235". A negative digit skips the
            // pattern and gives "1234.5".
            if (digit < 0) return value.ToString(LanguageHelper.EnglishNumbericCulture);
            return value.ToString($"N{digit}", LanguageHelper.EnglishNumbericCulture);
        }

        /// <summary>
        /// 數值轉字串(英文格式)
        /// </summary>
        /// <param name="digit">小數點長度,輸入負數時,只回傳值非格式化後字串</param>
        public static string ToNumbericString(this decimal? value, int digit = DefaultDigit)
        {
            if (value.HasValue) return value.Value.ToNumbericString(digit);
            return null;
        }

        /// <summary>
        /// 數值轉字串(英文格式)
        /// </summary>
        /// <param name="digit">小數點長度,輸入負數時,只回傳值非格式化後字串</param>
        public static string ToNumbericString(this double value, int digit = DefaultDigit)
        {
            // Same rules as for decimal, but rounding works on the binary double value, so a value
            // such as 2.675 with digit 2 may come out as "2.67" instead of "2.68".
            if (digit < 0) return value.ToString(LanguageHelper.EnglishNumbericCulture);
            return value.ToString($"N{digit}", LanguageHelper.EnglishNumbericCulture);
        }

        /// <summary>
        /// 數值轉字串(英文格式)
        /// </summary>
        /// <param name="digit">小數點長度,輸入負數時,只回傳值非格式化後字串</param>
        public static string ToNumbericString(this double? value, int digit = DefaultDigit)
        {
            if (value.HasValue) return value.Value.ToNumbericString(digit);
            return null;
        }

        /// <summary>
        /// 數值轉字串(英文格式)
        /// </summary>
        public static string ToNumbericString(this int value)
        {
            // "N0" on an int only adds group separators, e.g. 1234567 gives "1,234,567".
            return value.ToString("N0", LanguageHelper.EnglishNumbericCulture);
        }

        /// <summary>
        /// 數值轉字串(英文格式)
        /// </summary>
        public static string ToNumbericString(this int? value)
        {
            if (value.HasValue) return value.Value.ToNumbericString();
            return null;
        }

        /// <summary>
        /// 數值轉幣值類型字串(統籌格式,建議調用型別使用Decimal,可減少轉型誤差 => EX: 841011278.99.ToCurrencyString())
        /// </summary>
        /// <param name="currencyCulture">預設採行Afirca格式----> EX: 123456789.99.CurrenyString() => R 123,456,789.99</param>
        public static string ToCurrencyString(this decimal value, int digit = DefaultDigit, System.Globalization.CultureInfo currencyCulture = null)
        {
            // A supplied culture fully controls the symbol, its placement and the separators. The
            // R culture is used only when currencyCulture is null.
            if (currencyCulture != null)
            {
                return value.ToString($"C{digit}", currencyCulture);
            }

            // Apart from the symbol, the default follows en-US currency rules, including group
            // separators and the en-US pattern for negative amounts.
            return value.ToString($"C{digit}", LanguageHelper.AfricaCurrencyCulture);
        }

        /// <summary>
        /// 數值轉幣值類型字串(統籌格式,建議調用型別使用Decimal,可減少轉型誤差 => EX: 841011278.99.ToCurrencyString())
        /// </summary>
        /// <param name="currencyCulture">預設採行Afirca格式----> EX: 123456789.99.CurrenyString() => R 123,456,789.99</param>
        public static string ToCurrencyString(this decimal? value, int digit = DefaultDigit, System.Globalization.CultureInfo currencyCulture = null)
        {
            // No value gives null, not a formatted zero amount.
            if (value.HasValue) return value.Value.ToCurrencyString(digit, currencyCulture);
            return null;
        }

        /// <summary>
        /// 數值轉幣值類型字串(統籌格式,建議調用型別使用Decimal,可減少轉型誤差 => EX: 841011278.99.ToCurrencyString())
        /// </summary>
        /// <param name="currencyCulture">預設採行Afirca格式----> EX: 123456789.99.CurrenyString() => R 123,456,789.99</param>
        public static string ToCurrencyString(this double value, int digit = DefaultDigit, System.Globalization.CultureInfo currencyCulture = null)
        {
            if (currencyCulture != null)
            {
                return value.ToString($"C{digit}", currencyCulture);
            }

            return value.ToString($"C{digit}", LanguageHelper.AfricaCurrencyCulture);
        }

        /// <summary>
        /// 數值轉幣值類型字串(統籌格式,建議調用型別使用Decimal,可減少轉型誤差 => EX: 841011278.99.ToCurrencyString())
        /// </summary>
        /// <param name="currencyCulture">預設採行Afirca格式----> EX: 123456789.99.CurrenyString() => R 123,456,789.99</param>
        public static string ToCurrencyString(this double? value, int digit = DefaultDigit, System.Globalization.CultureInfo currencyCulture = null)
        {
            if (value.HasValue) return value.Value.ToCurrencyString(digit, currencyCulture);
            return null;
        }

        /// <summary>
        /// 數值轉幣值類型字串(統籌格式,建議調用型別使用Decimal,可減少轉型誤差 EX: 841011278.ToCurrencyString())
        /// </summary>
        /// <param name="currencyCulture">預設採行Afirca格式----> EX: 123456789.CurrenyString() => R 123,456,789.00</param>
        public static string ToCurrencyString(this int value, System.Globalization.CultureInfo currencyCulture = null)
        {
            if (currencyCulture != null)
            {
                // "C" without a precision takes its decimal places from the culture's
                // CurrencyDecimalDigits, which is 2 for en-US and so also for the default R
                // culture; e.g. 5 is shown with two decimal places.
                return value.ToString("C", currencyCulture);
            }

            return value.ToString("C", LanguageHelper.AfricaCurrencyCulture);
        }

        /// <summary>
        /// 數值轉幣值類型字串(統籌格式,建議調用型別使用Decimal,可減少轉型誤差 => EX: 841011278.ToCurrencyString())
        /// </summary>
        /// <param name="currencyCulture">預設採行Afirca格式----> EX: 123456789.CurrenyString() => R 123,456,789.00</param>
        public static string ToCurrencyString(this int? value, System.Globalization.CultureInfo currencyCulture = null)
        {
            if (value.HasValue) return value.Value.ToCurrencyString(currencyCulture);
            return null;
        }

        #endregion Methods
    }
}
