namespace VELVOLIO.AlviRia.Core
{
    /// <summary>
    /// 類型轉換器
    /// </summary>
    public interface ITypeConverter
    {
        /// <summary>
        /// 強制轉換,空值時回傳預設值
        /// </summary>
        object Convert(object value);

        /// <summary>
        /// 嘗試轉換,無法轉換時回傳null
        /// </summary>
        object TryConvert(object value);
    }
}
