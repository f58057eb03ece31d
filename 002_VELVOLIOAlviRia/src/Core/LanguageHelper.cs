/*
 * Central entry point for localized text. When multi-language is off in AlviRiaConfig.Product,
 * each Get* method returns the caller's original text unchanged. Otherwise it asks the static
 * LocalizedStringProvider and falls back to the original text when the provider returns null.
 * InitLocalizedStringProvider creates and loads the provider and must run before any lookup while
 * multi-language is on. Code, enum, common and database lookups build dotted keys and go through
 * GetLocalizedString; validation messages come from a per-culture table filled in the static
 * constructor. The class also switches thread cultures and supplies cultures used for number and
 * currency formatting.
 */
using VELVOLIO.AlviRia.Configuration;
using VELVOLIO.AlviRia.Resource;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Threading;

namespace VELVOLIO.AlviRia.Core
{
    /// <summary>
    /// 語系共用類別
    /// </summary>
    public static class LanguageHelper
    {
        /// <summary> 語系字串提供者 </summary>
        public static ILocalizedStringProvider LocalizedStringProvider { get; set; }

        #region CultureInfo

        /// <summary> 英文數字格式的語系 </summary>
        public static CultureInfo EnglishNumbericCulture => CultureInfo.GetCultureInfo("en-US");

        /// <summary> 非洲的數字格式的語系 </summary>
        public static CultureInfo AfricaCurrencyCulture
        {
            // Built on first read and then cached in africaCurrencyCulture. A new CultureInfo is
            // created instead of using GetCultureInfo because the instances GetCultureInfo returns
            // are read-only, and their NumberFormat could not be changed. Apart from the currency
            // symbol R, formatting follows en-US.
            get
            {
                if (africaCurrencyCulture == null)
                {
                    var culture = new CultureInfo("en-US");
                    culture.NumberFormat.CurrencySymbol = "R";
                    africaCurrencyCulture = culture;
                }

                return africaCurrencyCulture;
            }
        }

        /// <summary> 依指定的語系設定 CurrentCulture 與 CurrentUICulture </summary>
        /// <param name="cultureName">語系名稱，需 Ex: en-US </param>
        public static void ChangeCurrentCulture(string cultureName)
        {
            // Any name starting with "en-" (case-sensitive) sets the formatting culture to en-US
            // while the UI culture keeps the requested name, e.g. "en-ZA" gives en-US numbers with
            // en-ZA resources. Other names set both cultures to the same value. An unknown name
            // makes GetCultureInfo throw CultureNotFoundException, and a null name throws on
            // StartsWith.
            if (cultureName.StartsWith("en-"))
                Thread.CurrentThread.CurrentCulture = EnglishNumbericCulture;
            else
                Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(cultureName);

            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(cultureName);
        }

        /// <summary>
        /// 取得系統設定中的語系列表
        /// <para>
        /// 若沒有設定，則只回傳 en-US
        /// </para>
        /// </summary>
        public static List<LangCultureInfo> GetAvailableCultureInfos()
        {
            List<LangCultureInfo> list = new List<LangCultureInfo>();
            // Each configured language is resolved through GetCultureInfo, so one unknown name
            // makes the whole call throw.
            if (AlviRiaConfig.Product.Languages.Count > 0)
            {
                foreach (string language in AlviRiaConfig.Product.Languages)
                {
                    CultureInfo cultureInfo = CultureInfo.GetCultureInfo(language);
                    list.Add(new LangCultureInfo(cultureInfo.Name, cultureInfo.DisplayName));
                }
            }
            else
            {
                CultureInfo cultureInfo = CultureInfo.GetCultureInfo("en-US");
                list.Add(new LangCultureInfo(cultureInfo.Name, cultureInfo.DisplayName));
            }

            return list;
        }

        /// <summary> 目前的語系名稱 Ex: en-US </summary>
        public static string GetCurrentUICultureName()
        {
            return Thread.CurrentThread.CurrentUICulture.Name;
        }

        private static CultureInfo africaCurrencyCulture = null;

        #endregion CultureInfo

        #region 初始化

        /// <summary> 初始語系字串提供者 </summary>
        public static void InitLocalizedStringProvider()
        {
            // When multi-language is off, no provider is created and LocalizedStringProvider stays
            // null. Every method here that uses the provider checks the same flag first, which
            // keeps this consistent only while the flag does not change after startup.
            if (AlviRiaConfig.Product.EnabledMultiLang == false)
                // 不啟用語系
                return;

            // 設定語系字串提供者
            DatabaseStringProvider localizedStringProvider = new DatabaseStringProvider();
            LanguageHelper.LocalizedStringProvider = localizedStringProvider;
            LanguageHelper.LocalizedStringProvider.LoadResources();
        }

        /// <summary> 讀取語系資料 </summary>
        public static void LoadResources()
        {
            if (AlviRiaConfig.Product.EnabledMultiLang == false)
                // 不啟用語系
                return;

            // Reloads into the existing provider, so with multi-language on,
            // InitLocalizedStringProvider must have run first.
            LanguageHelper.LocalizedStringProvider.LoadResources();
        }

        /// <summary> 取得前端可以使用的語系字串清單 </summary>
        public static IDictionary<string, string> GetFrontEndResources()
        {
            // Callers get null rather than an empty dictionary when multi-language is off.
            if (AlviRiaConfig.Product.EnabledMultiLang == false)
                // 不啟用語系
                return null;

            return LanguageHelper.LocalizedStringProvider.GetFrontEndResources();
        }

        #endregion 初始化

        #region 取得語系字串

        /// <summary> 取得 Model, Ex: ItemModel </summary>
        /// <param name="originDisplay">原來設定於 Model 中的值</param>
        /// <param name="containerType">Model 的類別</param>
        /// <param name="propertyName">屬性名稱</param>
        public static string GetModelString(string originDisplay, Type containerType, string propertyName)
        {
            if (AlviRiaConfig.Product.EnabledMultiLang == false)
                return originDisplay;

            string result = LocalizedStringProvider.GetModelString(containerType, propertyName);

            return GetResult(originDisplay, result);
        }

        #endregion 取得語系字串

        /// <summary> 驗證文字資料 </summary>
        /// <param name="originDisplay">原來設定於 Model 中的值</param>
        /// <param name="result">翻譯後的文字</param>
        private static string GetResult(string originDisplay, string result)
        {
            // A null from the provider means there is no translation, so the original text is
            // kept. An empty string counts as a translation and is returned as it is.
            if (result != null)
                return result;

            return originDisplay;
        }

        /// <summary> 取得 Model 屬性的中繼資料 Ex: Display </summary>
        /// <param name="originDisplay">原來設定於 Model 中的值</param>
        /// <param name="model">Model 的類別</param>
        /// <param name="propertyName">屬性名稱</param>
        /// <param name="metadataName">中繼資料名稱，Ex: Display</param>
        public static string GetModelString(string originDisplay, Type model, string propertyName, string metadataName)
        {
            if (AlviRiaConfig.Product.EnabledMultiLang == false)
                return originDisplay;

            string result = LocalizedStringProvider.GetModelString(model, propertyName, metadataName);

            return GetResult(originDisplay, result);
        }

        /// <summary> 取得表格多語系欄位值 </summary>
        /// <param name="originDisplay">原來設定於表格中的值</param>
        /// <param name="packNo">表格名稱</param>
        /// <param name="langIndex">語系的類型</param>
        public static string GetPackString(string originDisplay, string packNo, PrgLangIndexes langIndex)
        {
            if (AlviRiaConfig.Product.EnabledMultiLang == false)
                return originDisplay;

            string result = LocalizedStringProvider.GetPackString(packNo, langIndex);

            return GetResult(originDisplay, result);
        }

        /// <summary> 取得系統語系資源 </summary>
        /// <param name="originDisplay">原來設定於 Model 中的值</param>
        /// <param name="programNo">程式名稱</param>
        public static string GetProgramString(string originDisplay, string programNo)
        {
            if (AlviRiaConfig.Product.EnabledMultiLang == false)
                return originDisplay;

            string result = LocalizedStringProvider.GetProgramString(programNo);

            return GetResult(originDisplay, result);
        }

        /// <summary> 取得語系資源 </summary>
        /// <param name="originDisplay">原來設定於 Model 中的值</param>
        /// <param name="key">Key</param>
        public static string GetLocalizedString(string originDisplay, string key)
        {
            if (AlviRiaConfig.Product.EnabledMultiLang == false)
                return originDisplay;

            string result = LocalizedStringProvider.GetLocalizedString(key);

            return GetResult(originDisplay, result);
        }

        /// <summary>
        /// 代碼表語系資訊
        /// </summary>
        public static string GetCodeString(string originDisplay, string ckind, string codeNo)
        {
            if (AlviRiaConfig.Product.EnabledMultiLang == false)
                return originDisplay;

            if (string.IsNullOrWhiteSpace(ckind) || string.IsNullOrWhiteSpace(codeNo))
                return originDisplay;

            // Key example: ckind "A" and codeNo "01" give "Code.A.01". A blank part returns the
            // original text before any key is built.
            string key = "Code." + ckind + "." + codeNo;

            // GetLocalizedString already checks the flag and applies the fallback, so result is
            // null here only when originDisplay itself is null.
            string result = GetLocalizedString(originDisplay, key);

            return GetResult(originDisplay, result);
        }

        /// <summary>
        /// Enum語系資訊
        /// </summary>
        public static string GetEnumString(string originDisplay, Type type, string enumName)
        {
            if (AlviRiaConfig.Product.EnabledMultiLang == false)
                return originDisplay;

            // type.Name has no namespace, so for an enum OrderStatus and member Open the key is
            // "Enums.OrderStatus.Open". Same-named enums in different namespaces therefore share
            // keys.
            string key = "Enums." + type.Name + "." + enumName;

            string result = GetLocalizedString(originDisplay, key);

            return GetResult(originDisplay, result);
        }

        /// <summary>
        /// 一般性語系資訊
        /// </summary>
        public static string GetCommonString(string originDisplay, string name)
        {
            if (AlviRiaConfig.Product.EnabledMultiLang == false)
                return originDisplay;

            string key = "Common." + name;

            string result = GetLocalizedString(originDisplay, key);

            return GetResult(originDisplay, result);
        }

        /// <summary>
        /// 資料庫欄位語系資訊
        /// </summary>
        public static string GetDatabaseString(string originDisplay, string name)
        {
            if (AlviRiaConfig.Product.EnabledMultiLang == false)
                return originDisplay;

            string key = "Database." + name;

            string result = GetLocalizedString(originDisplay, key);

            return GetResult(originDisplay, result);
        }

        /// <summary>
        /// 內建驗證文字(如果有被使用端設定錯誤訊息則不驗證)
        /// </summary>
        public static string GetValidationBuiltInMessage(ValidationAttribute attribute, string originMessage, string metadataName)
        {
            // A caller-set ErrorMessage or ErrorMessageResourceName takes priority and the
            // original message is returned. Only attributes left on their default text get the
            // built-in translations.
            bool isValidationMessageSetted = attribute.ErrorMessage!= null || attribute.ErrorMessageResourceName != null;
            if (isValidationMessageSetted) return originMessage;

            return GetBuiltInMessage(originMessage, metadataName);
        }

        /// <summary>
        /// 取得多語系字串中的內建Message文字集中心
        /// </summary>
        public static string GetBuiltInMessage(string originMessage, string metadataName)
        {
            if (AlviRiaConfig.Product.EnabledMultiLang == false)
                return originMessage;

            string currentUICultureName = GetCurrentUICultureName();
            
            // The culture lookup ignores case, so a UI culture named zh-TW matches the zh-tw
            // table, while the metadata name lookup is case-sensitive. Only zh-tw is filled in, so
            // any other culture gets originMessage.
            if (_builtInMessage.ContainsKey(currentUICultureName))
            {
                if (_builtInMessage[currentUICultureName].ContainsKey(metadataName))
                    return _builtInMessage[currentUICultureName][metadataName];
            }

            return originMessage;
        }

        /// <summary> 取得指定語系中的內建 Message 文字集中心 </summary>
        public static IDictionary<string, Dictionary<string, string>> _builtInMessage;
        /// <summary>
        /// Runs once, on first use of the class, and reads the flag at that moment. With
        /// multi-language off the table stays null; GetBuiltInMessage never reaches it because it
        /// checks the same flag first.
        /// </summary>
        static LanguageHelper()
        {
            if (AlviRiaConfig.Product.EnabledMultiLang == false)
                return;

            _builtInMessage = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

            Dictionary<string, string> dicTW = new Dictionary<string, string>();
            _builtInMessage.Add("zh-tw", dicTW);
            dicTW.Add("Required", "{0} 欄位是必要項.");
            dicTW.Add("Description", "請輸入 {0}.");
            dicTW.Add("Decimal", "{0} 不是正確的數值.");
            dicTW.Add("Rate", "{0} 不是正確的數值.");
            dicTW.Add("Price", "{0} 不是正確的數值.");
            dicTW.Add("Amount", "{0} 不是正確的數值.");
            dicTW.Add("TaxRatio", "{0} 不是正確的數值.");
            dicTW.Add("Cost", "{0} 不是正確的數值.");
            dicTW.Add("Integer", "{0} 欄位不是整數.");
            dicTW.Add("Quantity", "{0} 欄位不是整數.");
            dicTW.Add("Numberic", "{0} 不是正確的數值.");
            dicTW.Add("Range", "欄位 {0} 必須是最小為 {1} 且最大為 {2}.");
            dicTW.Add("MultiEmail", "請輸入正確的Email.");
            dicTW.Add("RegularExpression", "請輸入合法的值.");
            dicTW.Add("YesNo", "{0} 欄位必須為Y或N.");
            // Placeholders follow the argument order the data annotation attributes use:
            // StringLength passes name, maximum and then minimum length; Range passes name,
            // minimum and then maximum.
            dicTW.Add("StringLength", "欄位 {0} 必須是最小長度為 {2} 且最大長度為 {1} 的字串.");                
        }
    }
}
