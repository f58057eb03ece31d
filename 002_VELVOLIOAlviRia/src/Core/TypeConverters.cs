/*
 * Converters from loosely typed values to primitive CLR types, used through ITypeConverter's
 * Convert and TryConvert. Convert treats null, DBNull and blank text as missing and returns the
 * type's default: null, '\0', zero, DateTime.MinValue or false. For any other value, Convert
 * leaves the work to System.Convert, which throws on bad input. Apart from strings, TryConvert
 * parses the value's string form with the type's TryParse and returns null on failure, so a caller
 * can tell failure from a real zero. EnumConverter needs the target enum type and works only
 * through its own overloads.
 */
using VELVOLIO.AlviRia.Extensions;
using System;

namespace VELVOLIO.AlviRia.Core
{
    /// <summary>
    /// 字串轉換器
    /// </summary>
    public class StringConverter : ITypeConverter
    {
        public object Convert(object value)
        {
            // Whitespace-only text becomes null, not the original spaces.
            if (StringExtensions.IsNullOrEmpty(value)) return null;
            return value.ToString();
        }

        public object TryConvert(object ValueToConvert)
        {
            return Convert(ValueToConvert);
        }
    }

    /// <summary>
    /// 字元轉換器
    /// </summary>
    public class CharConverter : ITypeConverter
    {
        public object Convert(object value)
        {
            if (StringExtensions.IsNullOrEmpty(value)) return '\0';
            // For a string, ToChar needs exactly one character, so "AB" throws FormatException.
            return System.Convert.ToChar(value);
        }

        public object TryConvert(object value)
        {
            // Blank input turns into a null string, which TryParse rejects, so the result is null
            // rather than '\0'.
            if (!char.TryParse(StringExtensions.ObjectToString(value), out char result)) return null;
            return result;
        }
    }

    /// <summary>
    /// 整數轉換器
    /// </summary>
    public class IntegerConverter : ITypeConverter
    {
        public object Convert(object value)
        {
            if (StringExtensions.IsNullOrEmpty(value)) return 0;
            // Convert.ToInt32 rounds a double to the nearest even value, e.g. 2.5 gives 2 and 3.5
            // gives 4. The string "2.5" throws FormatException instead.
            return System.Convert.ToInt32(value);
        }

        public object TryConvert(object value)
        {
            // int.TryParse uses integer style and the current culture, so "1,000" fails and yields
            // null while Convert would also reject it.
            if (!int.TryParse(StringExtensions.ObjectToString(value), out int result)) return null;
            return result;
        }
    }

    /// <summary>
    /// 短整數轉換器
    /// </summary>
    public class ShortConverter : ITypeConverter
    {
        public object Convert(object value)
        {
            if (StringExtensions.IsNullOrEmpty(value)) return (short)0;
            return System.Convert.ToInt16(value);
        }

        public object TryConvert(object value)
        {
            if (!short.TryParse(StringExtensions.ObjectToString(value), out short result)) return null;
            return result;
        }
    }

    /// <summary>
    /// 倍精度數值轉換器
    /// </summary>
    public class DoubleConverter : ITypeConverter
    {
        public object Convert(object value)
        {
            if (StringExtensions.IsNullOrEmpty(value)) return 0d;
            return System.Convert.ToDouble(value);
        }

        public object TryConvert(object value)
        {
            // Parsing uses the current culture's decimal and group separators, so the same text
            // can give different numbers, or fail, under different thread cultures.
            if (!double.TryParse(StringExtensions.ObjectToString(value), out double result)) return null;
            return result;
        }
    }

    /// <summary>
    /// Decimal轉換器
    /// </summary>
    public class DecimalConverter : ITypeConverter
    {
        public object Convert(object value)
        {
            if (StringExtensions.IsNullOrEmpty(value)) return 0.0m;
            return System.Convert.ToDecimal(value);
        }

        public object TryConvert(object value)
        {
            if (!decimal.TryParse(StringExtensions.ObjectToString(value), out decimal result)) return null;
            return result;
        }
    }

    /// <summary>
    /// 長整數轉換器
    /// </summary>
    public class LongConverter : ITypeConverter
    {
        public object Convert(object value)
        {
            if (StringExtensions.IsNullOrEmpty(value)) return 0L;
            return System.Convert.ToInt64(value);
        }

        public object TryConvert(object value)
        {
            if (!long.TryParse(StringExtensions.ObjectToString(value), out long result)) return null;
            return result;
        }
    }

    /// <summary>
    /// 單精度數值轉換器
    /// </summary>
    public class FloatConverter : ITypeConverter
    {
        public object Convert(object value)
        {
            if (StringExtensions.IsNullOrEmpty(value)) return 0f;
            return System.Convert.ToSingle(value);
        }

        public object TryConvert(object value)
        {
            if (!float.TryParse(StringExtensions.ObjectToString(value), out float result)) return null;
            return result;
        }
    }

    /// <summary>
    /// 日期時間轉換器
    /// </summary>
    public class DateTimeConverter : ITypeConverter
    {
        public object Convert(object value)
        {
            if (StringExtensions.IsNullOrEmpty(value)) return DateTime.MinValue;
            return System.Convert.ToDateTime(value);
        }

        public object TryConvert(object value)
        {
            if (!DateTime.TryParse(StringExtensions.ObjectToString(value), out DateTime result)) return null;
            return result;
        }
    }

    /// <summary>
    /// 布林轉換器
    /// </summary>
    public class BooleanConverter : ITypeConverter
    {
        public object Convert(object value)
        {
            if (StringExtensions.IsNullOrEmpty(value)) return false;
            // For strings, Convert.ToBoolean accepts only "True" or "False" in any case, so "1"
            // throws. For numbers, any non-zero value is true.
            return System.Convert.ToBoolean(value);
        }

        public object TryConvert(object value)
        {
            if (!bool.TryParse(StringExtensions.ObjectToString(value), out bool result)) return null;
            return result;
        }
    }

    /// <summary>
    /// 列舉轉換器,需指定列舉型別
    /// </summary>
    public class EnumConverter : ITypeConverter
    {
        /// <summary>
        /// These interface overloads have no enum type to convert to, so callers must use the
        /// overloads that take a Type.
        /// </summary>
        public object Convert(object value)
        {
            throw new NotSupportedException("Enum conversion requires the enum type.");
        }

        public object TryConvert(object value)
        {
            throw new NotSupportedException("Enum conversion requires the enum type.");
        }

        /// <summary>
        /// 轉換為指定列舉型別,空值時回傳第一個列舉項目
        /// </summary>
        public object Convert(Type enumType, object value)
        {
            if (StringExtensions.IsNullOrEmpty(value))
            {
                // GetNames is ordered by underlying value, so blank input gives the lowest-valued
                // member, which need not be the one with value 0.
                string[] names = Enum.GetNames(enumType);
                return System.Convert.ChangeType(Enum.Parse(enumType, names[0]), enumType);
            }

            return System.Convert.ChangeType(Enum.Parse(enumType, value.ToString()), enumType);
        }

        /// <summary>
        /// 轉換為指定列舉型別,找不到對應的列舉項目時回傳 null
        /// </summary>
        public object TryConvert(Type enumType, object value)
        {
            try
            {
                return Convert(enumType, value);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
