/*
 * Turns enum types into lists. ToEnumInfoList pairs each member with its int value and its display
 * text. The text comes from StringExtensions' cached DisplayAttribute names and, when isTranslate
 * is true, is passed through LanguageHelper.GetEnumString. ToEnumList returns every member value
 * of T.
 */
using VELVOLIO.AlviRia.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELVOLIO.AlviRia.Extensions
{
    public static class EnumExtensions
    {
        #region Methods

        /// <summary>
        /// 包裝Enum成EnumInfo
        /// </summary>
        public static List<EnumInfo> ToEnumInfoList(this Type type, bool isTranslate = true)
        {
            List<EnumInfo> list = new List<EnumInfo>();

            // 依型別取得Display的值取回相對應的Resource翻譯字串
            Dictionary<string, string> displayDictionary = StringExtensions.ToEnumDisplayDictionary(type);
            foreach (string displayKey in displayDictionary.Keys)
            {
                // The keys are member names, so Enum.Parse returns the named member.
                // Convert.ToInt32 then needs the underlying value to fit in an int; an enum value
                // outside that range throws OverflowException.
                Enum enumKey = (Enum)Enum.Parse(type, displayKey);
                int intKey = Convert.ToInt32(enumKey);
                string valueString = displayDictionary[displayKey];

                if (isTranslate)
                {
                    valueString = LanguageHelper.GetEnumString(valueString, type, displayKey);
                }

                list.Add(new EnumInfo { EnumKey = enumKey, DisplayText = valueString, IntKey = intKey });
            }

            return list;
        }

        /// <summary>
        /// 將Enum轉換成List
        /// </summary>
        public static List<T> ToEnumList<T>()
        {
            // 取得所有列舉名稱,轉換為强型別enum
            var enumValues = (Enum.GetNames(typeof(T))).Select(name => (T)Enum.Parse(typeof(T), name));

            // T must be an enum type, or Enum.GetNames throws ArgumentException. Members that
            // share a value appear once per name, so the list can hold the same value twice.
            return enumValues.ToList();
        }

        #endregion Methods
    }
}
