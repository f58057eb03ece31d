using System;
using System.Collections.Generic;
using System.Text;

namespace VELVOLIO.AlviRia.Core
{
    /// <summary>
    /// 類型轉換助理
    /// </summary>
    public static class TypeConverterHelper
    {
        /// <summary>
        /// Filled once in the static constructor and only read afterwards, so lookups share one
        /// instance per type.
        /// </summary>
        private static Dictionary<Type, ITypeConverter> TypeConverters = null;

        /// <summary>
        /// 建構子
        /// </summary>
        static TypeConverterHelper()
        {
            TypeConverters = new Dictionary<Type, ITypeConverter>();
            TypeConverters.Add(typeof(int), new IntegerConverter());
            TypeConverters.Add(typeof(long), new LongConverter());
            TypeConverters.Add(typeof(Int16), new ShortConverter());
            TypeConverters.Add(typeof(float), new FloatConverter());
            TypeConverters.Add(typeof(double), new DoubleConverter());
            TypeConverters.Add(typeof(decimal), new DecimalConverter());
            TypeConverters.Add(typeof(bool), new BooleanConverter());
            TypeConverters.Add(typeof(char), new CharConverter());
            TypeConverters.Add(typeof(DateTime), new DateTimeConverter());
            TypeConverters.Add(typeof(string), new StringConverter());
            // Enum is a single entry keyed on the base type; GetConvertType routes every enum type
            // here instead of looking up the concrete type.
            TypeConverters.Add(typeof(Enum), new EnumConverter());
        }

        /// <summary>
        /// 取得對應的資料型別處理類別
        /// </summary>
        /// <typeparam name="T">資料類別</typeparam>
        /// <returns>ITypeConverter</returns>
        private static ITypeConverter GetConvertType<T>()
        {
            return GetConvertType(typeof(T));
        }

        /// <summary>
        /// 取得對應的資料型別處理類別
        /// </summary>
        /// <param name="type">資料類別</param>
        /// <returns>ITypeConverter</returns>
        private static ITypeConverter GetConvertType(Type type)
        {
            // Checked before the dictionary lookup because concrete enum types are never keys in
            // the table.
            if (type.IsEnum)
                return TypeConverters[typeof(Enum)];
            Type nullable = type;
            // Nullable<T> is unwrapped so int? uses the int converter; the converter itself
            // decides what a null value becomes.
            if (nullable.IsGenericType && nullable.GetGenericTypeDefinition() == typeof(Nullable<>))
                nullable = type.GetGenericArguments()[0];
            if (TypeConverters.ContainsKey(nullable))
                return TypeConverters[nullable];
            // Unsupported types return null, so the public Convert and TryConvert methods throw
            // NullReferenceException rather than a clear error.
            return null;
        }

        /// <summary>
        /// 以轉換方法將值轉為目標類別
        /// </summary>
        /// <param name="type">指定類別</param>
        /// <param name="value">值</param>
        /// <returns>object</returns>
        public static object TryConvert(Type type, object value)
        {
            // Nullable<T> is unwrapped first, so a nullable enum takes the enum path as well.
            Type targetType = Nullable.GetUnderlyingType(type) ?? type;
            ITypeConverter convertType = GetConvertType(targetType);
            // Enums need the concrete target type, which the single-argument ITypeConverter
            // methods cannot carry, hence the cast to EnumConverter.
            if (targetType.IsEnum)
                return ((EnumConverter)convertType).TryConvert(targetType, value);
            else
                return convertType.TryConvert(value);
        }

        /// <summary>
        /// 以轉換方法將值轉為目標類別
        /// </summary>
        /// <typeparam name="T">指定類別</typeparam>
        /// <param name="value">值</param>
        /// <returns>object</returns>
        public static object TryConvert<T>(object value)
        {
            return TryConvert(typeof(T), value);
        }

        /// <summary>
        /// 以強制轉換方法將值轉為目標類別
        /// </summary>
        /// <param name="type">指定類別</param>
        /// <param name="value">值</param>
        /// <returns>object</returns>
        public static object Convert(Type type, object value)
        {
            Type targetType = Nullable.GetUnderlyingType(type) ?? type;
            ITypeConverter convertType = GetConvertType(targetType);
            // Same enum path as TryConvert, except that a name no member has throws here.
            if (targetType.IsEnum)
                return ((EnumConverter)convertType).Convert(targetType, value);
            else
                return convertType.Convert(value);
        }

        /// <summary>
        /// 以強制轉換方法將值轉為目標類別
        /// </summary>
        /// <typeparam name="T">指定類別</typeparam>
        /// <param name="value">值</param>
        /// <returns>object</returns>
        public static object Convert<T>(object value)
        {
            return Convert(typeof(T), value);
        }
    }
}
