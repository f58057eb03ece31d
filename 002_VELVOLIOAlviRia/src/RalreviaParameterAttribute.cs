using System;

namespace VELVOLIO.AlviRia
{
    /// <summary>
    /// WebSite,WebService 所使用的全域參數, Cookie,Sesssion,自訂欄位等
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public abstract class RalreviaParameterAttribute : Attribute
    {
        /// <summary>
        /// 取得參數值
        /// </summary>
        /// <returns></returns>
        public abstract object GetImplementParameterValue();

        /// <summary>
        /// 參數名稱
        /// </summary>
        public string ParameterName { get; set; }

        /// <summary>
        /// Holds a value given through SetParameterValue; it takes precedence over
        /// GetImplementParameterValue.
        /// </summary>
        private object ParameterValue { get; set; }

        /// <summary>
        /// This is a separate flag so that a value set to null still counts as set and is returned
        /// as null, instead of falling back to the implementation.
        /// </summary>
        private bool HasParameterValue { get; set; }

        /// <summary>
        /// 初始化(呼叫端指定參數名稱)
        /// </summary>
        /// <param name="parameterName">參數名稱</param>
        public RalreviaParameterAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        /// <summary>
        /// 取得實際值
        /// </summary>
        /// <returns></returns>
        public object GetParameterValue()
        {
            // A set value, even null, wins. Otherwise the subclass computes the value again on
            // every call, with no caching.
            if (HasParameterValue)
                return ParameterValue;
            else
                return GetImplementParameterValue();
        }

        /// <summary>
        /// 設定參數值
        /// </summary>
        /// <param name="parameterValue"></param>
        public void SetParameterValue(object parameterValue)
        {
            // Once set, there is no way back to the computed value.
            HasParameterValue = true;
            ParameterValue = parameterValue;
        }
    }


    /// <summary>
    /// 敏感性欄位(不同客戶行為邏輯可能不同)
    /// </summary>
    public class SensitiveAttribute : Attribute
    {
        /// <summary>
        /// 敏感性欄位概念是在助人工具計算出來的。
        /// </summary>
        public SensitiveColumns SensitiveColumn { get; set; }

        /// <summary>
        /// Tags a property with a SensitiveColumns category; the code that reads the attribute
        /// decides what that means.
        /// </summary>
        public SensitiveAttribute(SensitiveColumns sensitiveColumn)
        {
            SensitiveColumn = sensitiveColumn;
        }
    }

    /// <summary>
    /// 對應到 RSO 中的 Model Name, 用來顯示Rso語言檔, 因為Model Name會和Table/Column Name相同因此需要此屬性指定
    /// </summary>
    public class ModelLangAttribute : Attribute
    {
        public ModelLangAttribute(string modelName)
        {
            this.ModelName = modelName;
        }

        public string ModelName { get; set; }
    }

    /// <summary>
    /// 屬性名稱: Model/Label/Key
    /// 屬性值: 為 RS Key
    /// ex: [ModelPropertyLang("Insure/Address")] =>RsoModelConfiguration.GetRs(new Dto.RsoModel("Insure", "Address"), true);
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ModelPropertyLangAttribute : Attribute
    {
        /// <summary>
        /// A null, empty or blank key throws NullReferenceException when the attribute is
        /// constructed, which happens when it is read through reflection.
        /// </summary>
        public ModelPropertyLangAttribute(string rsoKey)
        {
            if (string.IsNullOrWhiteSpace(rsoKey))
                throw new NullReferenceException();

            this.RsoKey = rsoKey;
        }

        /// <summary>
        /// 一個model 中 anno key 會用到那個Model, 只有set model 時才會用到
        /// </summary>
        public string RsoKey { get; set; }
    }
}
