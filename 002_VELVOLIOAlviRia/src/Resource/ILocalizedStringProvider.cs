using System;
using System.Collections.Generic;

namespace VELVOLIO.AlviRia.Resource
{
    /// <summary>
    /// 語系字串提供者; every lookup answers for the current UI culture, or null when it has no string
    /// </summary>
    public interface ILocalizedStringProvider
    {
        /// <summary> 讀取語系資料 </summary>
        void LoadResources();

        /// <summary> 目前語系的全部字串 </summary>
        IDictionary<string, string> GetFrontEndResources();

        /// <summary> Model 屬性的顯示字串 </summary>
        string GetModelString(Type containerType, string propertyName);

        /// <summary> Model 屬性的中繼資料字串 Ex: Display </summary>
        string GetModelString(Type containerType, string propertyName, string metadataName);

        /// <summary> 表格多語系欄位字串 </summary>
        string GetPackString(string packNo, PrgLangIndexes langIndex);

        /// <summary> 程式名稱字串 </summary>
        string GetProgramString(string programNo);

        /// <summary> 依Key取得字串 </summary>
        string GetLocalizedString(string key);
    }
}
