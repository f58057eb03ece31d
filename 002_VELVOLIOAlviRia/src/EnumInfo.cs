/*
 * Holds one enum member as its Enum value, integer value and display text; GetEnumList builds the
 * list for an enum type through the ToEnumInfoList extension.
 */
using VELVOLIO.AlviRia.Extensions;
using System;
using System.Collections.Generic;
using System.Resources;

namespace VELVOLIO.AlviRia
{
    #region Enum
    public class EnumInfo
    {
        public Enum EnumKey { get; set; }

        public Int32 IntKey { get; set; }

        public string DisplayText { get; set; }

        /// <summary>
        /// EnuemInfoHelper.GetEnumList
        /// </summary>
        /// <returns></returns>
        public static List<EnumInfo> GetEnumList<TEnum>()
        {
            return typeof(TEnum).ToEnumInfoList();
        }
    }
    #endregion
}
