namespace VELVOLIO.AlviRia.Resource
{
    /// <summary>
    /// 語系名稱與顯示名稱
    /// </summary>
    public class LangCultureInfo
    {
        public LangCultureInfo(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        /// <summary> 語系名稱 Ex: en-US </summary>
        public string Name { get; set; }

        /// <summary> 顯示名稱 </summary>
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// 表格多語系欄位的類型
    /// </summary>
    public enum PrgLangIndexes
    {
    }
}
