/*
 * String and object helpers: conversions between enums and chars or ints, cached enum display
 * names, null-or-blank tests, a search wildcard test, case-insensitive comparison and file name
 * cleanup. Enum display names come from the DisplayAttribute on each member and are built once per
 * enum type into a shared cache. They are then passed through LanguageHelper.GetEnumString, so a
 * translation replaces them when multi-language is on. The blank tests treat null, DBNull and
 * whitespace-only text alike, and the type converters rely on that for their defaults.
 */
using VELVOLIO.AlviRia.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace VELVOLIO.AlviRia.Extensions
{
    public static class StringExtensions
    {
        #region CharEnumToString,ToEnum,ToEnumDisplayString

        #region Variables

        /// <summary>
        /// Cache from enum type to a member-name-to-display-text dictionary. Reads check it without
        /// locking. On a miss, the lock in ToEnumDisplayDictionary lets one thread build the entry
        /// while others wait and then find it on the second check. The cached dictionaries are
        /// handed straight to callers, so they must not be modified.
        /// </summary>
        private static ConcurrentDictionary<Type, Dictionary<string, string>> _cacheEnum = new ConcurrentDictionary<Type, Dictionary<string, string>>();

        private static readonly Object GetEnumDescDictionaryLock = new Object();

        #endregion Variables

        #region Methods
        // 並且在使用此教渡前應該考慮到,Enum在擴充後因不改變ASCII碼,可藉植物串接特性,亦即此段程式碼做了數值轉字串,然後字串又轉回整形的過程,如果該為碼數值改變,則此段又過代不符合原始定義,因此目前實作過程是建立新Type來定義實作,盡可能不要改變原始定義數值

        /// <summary>
        /// 將值轉最Enum,此態樣多用來處理系統目前多個編號需要混合使用的狀況,只需在Enum中実作轉換函數,透過<T>字串轉映射到該型別項目,此種寫法為Ugly,但應該在系統整合期間使用,不建議使用在正常交易過程
        /// </summary>
        /// <example>status.ToCharEnum<CEntrust1Status>(),顯示說明則用此方轉回字串,在轉型別</example>
        public static T ToCharEnum<T>(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return default(T);
            }
            if (value.Length > 1)
            {
                throw new ArgumentException("Argument length greater than one");
            }
            // The single character's code becomes the enum value, e.g. "A" gives the member with
            // value 65. Null or empty input gives default(T), which is value 0. CharEnumToString
            // reverses this mapping.
            return (T)Enum.ToObject(typeof(T), (ushort)value[0]);
        }

        /// <summary>
        /// char enum 轉string
        /// </summary>
        public static string CharEnumToString(this Enum value)
        {
            // Convert.ToInt32 reads the enum's numeric value, and the cast treats it as a UTF-16
            // code, so value 65 gives "A".
            string objVal = ((char)Convert.ToInt32(value)).ToString();
            return objVal;
        }

        /// <summary>
        /// 將整形轉成Enum 的模式,此態樣適合用在系統已經使用整形傳遞訊息,但未定義目前列舉值的情況,此時可用整形Enum定義之
        /// </summary>
        /// <example>(0).ToEnum<CEntrust1Status>()</example>
        public static T ToEnum<T>(this int value)
        {
            // Enum.ToObject does not check that the number is defined, so an undefined value
            // yields an enum holding that number, whose ToString is the number itself.
            return (T)Enum.ToObject(typeof(T), value);
        }

        /// <summary>
        /// enum 轉整型
        /// </summary>
        public static int ToInt(this Enum value)
        {
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// 以列舉型別取得顯示值
        /// </summary>
        internal static Dictionary<string, string> ToEnumDisplayDictionary(Type enumType)
        {
            // 若已在Cache表中則直接回傳
            if (_cacheEnum.ContainsKey(enumType)) return _cacheEnum[enumType];
            else
            {
                // 避免多執行緒讀取到不同值
                lock (GetEnumDescDictionaryLock)
                {
                    // 若已在Cache表中則直接回傳
                    if (_cacheEnum.ContainsKey(enumType)) return _cacheEnum[enumType];

                    // 依型別取得Display的值取回相對應的Resource翻譯字串
                    Dictionary<string, string> displayDictionary = new Dictionary<string, string>();
                    foreach (var name in Enum.GetNames(enumType))
                    {
                        // Display Name is preferred, then Description, then the member name.
                        // GetName and GetDescription look the text up through ResourceType when
                        // the attribute sets one.
                        DisplayAttribute displayAttribute = PropertiesHelper.GetAttributeByField<DisplayAttribute>(enumType, name);

                        if (displayAttribute != null)
                            displayDictionary.Add(name, displayAttribute.GetName() ?? displayAttribute.GetDescription() ?? name);
                        else
                            displayDictionary.Add(name, name);
                    }

                    // Add Cache
                    _cacheEnum[enumType] = displayDictionary;

                    // Return
                    return displayDictionary;
                }
            }
        }

        /// <summary>
        /// 取得列舉值的顯示語系字串
        /// </summary>
        public static string ToEnumDisplayString(this Enum value)
        {
            string name = value.ToString();
            Type enumType = value.GetType();
            return ToEnumDisplayString(name, enumType);
        }

        /// <summary>
        /// 取得列舉值的顯示語系字串
        /// </summary>
        public static string ToEnumDisplayShortName(this Enum value)
        {
            string name = value.ToString();
            Type enumType = value.GetType();
            DisplayAttribute displayAttribute = PropertiesHelper.GetAttributeByField<DisplayAttribute>(enumType, name);

            // GetShortName falls back to the attribute's Name when ShortName is not set; without a
            // DisplayAttribute the member name is used. Unlike ToEnumDisplayString, this reads the
            // attribute on every call instead of using the cache.
            string reuslt = displayAttribute?.GetShortName() ?? name;

            reuslt = LanguageHelper.GetEnumString(reuslt, enumType, name);

            return reuslt;
        }

        /// <summary>
        /// 取得列舉值的顯示語系字串
        /// </summary>
        public static string ToEnumDisplayString<T>(T value)
        {
            string name = value.ToString();
            Type enumType = typeof(T);
            return ToEnumDisplayString(name, enumType);
        }

        /// <summary>
        /// 取得列舉值的顯示語系字串
        /// </summary>
        private static string ToEnumDisplayString(string name, Type enumType)
        {
            string result = name;
            var displayDictionary = ToEnumDisplayDictionary(enumType);
            // A flags combination prints as e.g. "A, B", which is not a key, so the raw text is
            // kept and only the translation lookup can replace it.
            if (displayDictionary.Keys.Contains(name)) result = displayDictionary[name];

            // 有多語系,則使用多語系,沒有則使用預設值
            result = LanguageHelper.GetEnumString(result, enumType, name);

            return result;
        }

        #endregion Methods

        #endregion CharEnumToString,ToEnum,ToEnumDisplayString

        #region CreateGuid

        /// <summary>
        /// 建立一組Guid
        /// </summary>
        public static string CreateGuid()
        {
            // The "N" format gives 32 hexadecimal digits with no hyphens or braces.
            return Guid.NewGuid().ToString("N");
        }

        #endregion CreateGuid

        #region IsNullOrWhiteSpace,IsNullOrEmpty,WithoutSpace,ObjectToString

        /// <summary>
        /// 文字是否空或空白?
        /// </summary>
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// 去除空白
        /// </summary>
        public static string WithoutSpace(this string value)
        {
            // Only the space character is removed throughout. Trim then strips other whitespace,
            // such as tabs, from the ends only, so an inner tab stays.
            return value.Replace(" ", "").Trim();
        }

        /// <summary>
        /// Object轉String
        /// </summary>
        public static string ObjectToString(this object value)
        {
            // Whitespace-only text counts as empty, so "  " gives null rather than the spaces.
            if (IsNullOrEmpty(value))
                return null;

            return value.ToString();
        }

        /// <summary>
        /// 是否為空或空白
        /// </summary>
        public static bool IsNullOrEmpty(this object value)
        {
            // The test is on the ToString form, so any object whose ToString is blank counts as
            // empty, not only strings.
            if (value == null || value == DBNull.Value || StringExtensions.IsNullOrWhiteSpace(value.ToString()))
                return true;

            return false;
        }

        #endregion IsNullOrWhiteSpace,IsNullOrEmpty,WithoutSpace,ObjectToString

        #region IsSearchSymbol,EqualIgnoreCase

        #region Variables

        // 全域查詢符號
        private static string searchSymbol = @"*";

        #endregion Variables

        #region Methods

        /// <summary>
        /// 查詢符號
        /// </summary>
        public static bool IsSearchSymbol(this string value)
        {
            // Matches null, blank text or exactly "*". " * " with surrounding spaces is neither
            // blank nor equal to "*", so it returns false.
            return value.IsNullOrWhiteSpace() || value == searchSymbol;
        }

        /// <summary>
        /// 忽略大小寫的等號
        /// </summary>
        public static bool EqualIgnoreCase(this string value1, string value2)
        {
            // Two nulls are equal, and a null first value with a non-null second is not. A null
            // second value makes Equals return false.
            if (value1 == null) return value1 == value2;

            return value1.Equals(value2, StringComparison.OrdinalIgnoreCase);
        }

        #endregion Methods

        #endregion IsSearchSymbol,EqualIgnoreCase

        #region MakeFilenameValid

        /// <summary>
        /// 替換不合法的檔名
        /// <para>
        /// Q:"<b>Winamp v5..3 Full_Pro! =>上述的範例當中，因為句點無法作為檔名的結尾，所以系統自動把句點刪除變成 Winamp v5..3 Full_Pro! (不過在舊版的 95 作業系統當中，上個句點應該就不會被刪除了</b>"
        /// </para>
        /// </summary>
        /// <param name="filename">要轉換的檔名</param>
        public static string MakeFilenameValid(string filename)
        {
            //檔名為空
            if (string.IsNullOrWhiteSpace(filename))
                throw new ArgumentNullException();

            //非法字元換為半形空白
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            foreach (char c in invalidFileNameChars)
            {
                // Each invalid character becomes a space, so the length stays the same; which
                // characters are invalid depends on the operating system. A name made only of
                // invalid characters ends up as spaces and is rejected by the final blank check
                // with ArgumentNullException.
                filename = filename.Replace(c, ' ');
            }

            //檔名結尾是句點
            if (filename.EndsWith("."))
            {
                //把句點與空白去除
                //避免結尾為  ". "的字串,要確認有無副檔名
                //這行會自動去除最後的一個或數個句點
                string extention = Path.GetExtension(Regex.Replace(filename, @"\.+$", ""));

                // Trailing dots are removed only when the name without them still has an
                // extension. "report.txt.." becomes "report.txt", while "report..." keeps its dots
                // because "report" has no extension.
                if (!string.IsNullOrWhiteSpace(extention))
                    filename = Regex.Replace(filename, @"\.+$", "");
            }

            //檔名為空
            if (string.IsNullOrWhiteSpace(filename))
                throw new ArgumentNullException();

            return filename;
        }

        #endregion MakeFilenameValid
    }
}
