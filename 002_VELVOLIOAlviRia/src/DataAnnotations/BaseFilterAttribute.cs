using VELVOLIO.AlviRia.Core;
using VELVOLIO.AlviRia.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace VELVOLIO.AlviRia.DataAnnotations
{
    /// <summary>
    /// Custom Decimal data annotation attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DecimalAttribute : ValidationAttribute
    {
        /// <summary>
        /// Stored only; IsValid does not check the count of integer digits or Point.
        /// </summary>
        public int IntegerNumber { get; set; }

        public int Point { get; set; }

        public string ValidateName { get; set; }

        public bool AllowNegative { get; set; }

        public DecimalAttribute(int point = 2, string validateName = "Decimal", int integerNumber = 18)
        {
            this.Point = point;
            this.ValidateName = validateName;
            this.IntegerNumber = integerNumber;
        }

        public override string FormatErrorMessage(string name)
        {
            if (ErrorMessage == null && ErrorMessageResourceName == null)
                return string.Format("The {0} field is not a valid " + ValidateName, name);

            return base.FormatErrorMessage(name);
        }

        public override bool IsValid(object value)
        {
            // Null passes; pair with Required to demand a value.
            if (value == null)
                return true;

            // Valid whenever the value converts to decimal and is not negative unless
            // AllowNegative; precision is not checked here.
            object conval = TypeConverterHelper.TryConvert<decimal>(value);

            return conval != null && (AllowNegative || (decimal)conval >= 0);
        }

    }

    /// <summary>
    /// Custom Quantity data annotation attribute
    /// </summary>
    public class WeightQuantityAttribute : DecimalAttribute
    {
        //2位
        public WeightQuantityAttribute()
            : base(2, "Quantity", 10)
        { }
    }
    /// <summary>
    /// Custom WorkHour data annotation attribute
    /// </summary>
    public class WorkHourAttribute : DecimalAttribute
    {
        /// <summary>
        /// Two decimal places and three integer digits, e.g. up to 999.99 hours, are the declared
        /// limits.
        /// </summary>
        public WorkHourAttribute()
            : base(2, "Hour", 3)
        { }
    }

    /// <summary>
    /// Custom Amount data annotation attribute
    /// </summary>
    public class AmountAttribute : DecimalAttribute
    {
        //2位
        public AmountAttribute()
            : base(2, "Amount", 10)
        { }
    }

    /// <summary>
    /// Custom Price data annotation attribute
    /// </summary>
    public class PriceAttribute : DecimalAttribute
    {
        //2位
        public PriceAttribute()
            : base(2, "Price", 8)
        { }
    }

    /// <summary>
    /// Custom Cost data annotation attribute
    /// </summary>
    public class CostAttribute : DecimalAttribute
    {
        //4位
        public CostAttribute()
            : base(4, "Cost", 8)
        { }
    }

    /// <summary>
    /// Custom Rate data annotation attribute
    /// </summary>
    public class RateAttribute : DecimalAttribute
    {
        //8位
        public RateAttribute()
            : base(8, "Rate", 4)
        { }
    }

    /// <summary>
    /// Custom TaxRatio data annotation attribute
    /// </summary>
    public class TaxRatioAttribute : DecimalAttribute
    {
        //2位
        public TaxRatioAttribute()
            : base(2, "Tax Ratio", 2)
        { }
    }

    /// <summary>
    /// Custom DisplayFormatToMinute data annotation attribute
    /// </summary>
    public class DisplayFormatToMinuteAttribute : DisplayFormatAttribute
    {
        public DisplayFormatToMinuteAttribute() : base()
        {
            // The format string comes from DateTimeExtensions when the attribute is constructed.
            DataFormatString = DateTimeExtensions.GetDateTimeToMinuteDisplayFormat();
        }
    }


    /// <summary>
    /// Custom DisplayFormatToTime data annotation attribute
    /// </summary>
    public class DisplayFormatToTimeAttribute : DisplayFormatAttribute
    {
        public DisplayFormatToTimeAttribute() : base()
        {
            DataFormatString = DateTimeExtensions.GetDateTimeToTimeDisplayFormat();
        }
    }

    /// <summary>
    /// Custom Code Filter data annotation attribute
    /// </summary>
    public class CodeFilterAttribute : Attribute, BaseFilterAttribute
    {
        /// <summary>
        /// Defaults give a code-number filter shown as number and name, with the "all" option
        /// enabled.
        /// </summary>
        public CodeFilterAttribute(string ckind, CodeFilterTypes codeFilterType = CodeFilterTypes.CodeNo, CodeFormatTypes codeFormatType = CodeFormatTypes.CodeNoAndName, bool enabledAllOption = true, bool isCompanyCodes = false)
        {
            this.CKind = ckind;
            this.CodeFilterType = codeFilterType;
            this.CodeFormatType = codeFormatType;
            this.EnabledAllOption = enabledAllOption;
            this.IsCompanyCodes = isCompanyCodes;
        }
        /// <summary>
        /// 代码搜索方式(单, 多, 包含, 不包含) 
        /// </summary>
        public CodeFilterTypes CodeFilterType
        {
            get;
            set;
        }

        /// <summary>
        /// 代码搜索方式(单, 多, 包含, 不包含) 
        /// </summary>
        public CodeFormatTypes CodeFormatType
        {
            get;
            set;
        }
        /// <summary>
        /// 前端需要树效果 
        /// </summary>
        public string CKind
        {
            get;
            set;
        }
        /// <summary>
        /// 后端需要忽略的字段
        /// </summary>
        public string[] IgnoredCodeNos
        {
            get;
            set;
        }

        /// <summary>
        /// 多选下拉框控件是否启用全部选项
        /// </summary>
        public bool EnabledAllOption
        {
            get;
            set;
        }
        /// <summary>
        /// 带检察模糊查询
        /// </summary>
        public bool IsCompanyCodes
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Custom TypeaheadGrid Filter data annotation base attribute
    /// </summary>
    public abstract class TypeaheadGridFilterAttribute : Attribute, BaseFilterAttribute
    {
        /// <summary>
        /// Front-end directive name and the action serving its template; each subclass supplies
        /// defaults.
        /// </summary>
        public string Directive { get; set; }
        public string TypeaheadTemplateAction { get; set; }
        /// <summary>
        /// Custom parameters to apply when querying
        /// </summary>
        /// <returns></returns>
        public IDictionary<string, object> GetCustomParameters()
        {
            // A new dictionary on every call, so callers may change it freely.
            var dictionary = new Dictionary<string, object>();
            BuildCustomParameters(dictionary);
            return dictionary;
        }
        /// <summary>
        /// Custom parameters to apply when querying for the grid's data
        /// </summary>
        /// <param name="customParameters"></param>
        protected virtual void BuildCustomParameters(Dictionary<string, object> customParameters)
        {

        }
    }
    /// <summary>
    /// Custom Supplr TypeaheadGrid data annotation attribute
    /// </summary>
    public class CeSupplrTaGridFilterAttribute : TypeaheadGridFilterAttribute
    {
        public CeSupplrTaGridFilterAttribute(string directive = "ce-supplr-ta-grid", string typeaheadTemplateAction = "SupplrGrid")
        {
            Directive = directive;
            TypeaheadTemplateAction = typeaheadTemplateAction;
        }
    }
    /// <summary>
    /// Custom Custom TypeaheadGrid data annotation attribute
    /// </summary>
    public class CeCustomTaGridFilterAttribute : TypeaheadGridFilterAttribute
    {
        public bool CeLogisticDeliveryCustom { get; set; }
        public CeCustomTaGridFilterAttribute(string directive = "ce-custom-ta-grid", string typeaheadTemplateAction = "CustomGrid")
        {
            Directive = directive;
            TypeaheadTemplateAction = typeaheadTemplateAction;
        }
        protected override void BuildCustomParameters(Dictionary<string, object> customParameters)
        {
            // Flags are sent as "Y" only when set; false leaves the key out rather than sending
            // "N".
            if (CeLogisticDeliveryCustom)
                customParameters.Add("ce-logistic-delivery-custom", "Y");
        }
    }
    /// <summary>
    /// Custom Account TypeaheadGrid data annotation attribute
    /// </summary>
    public class CeAccountTaGridFilterAttribute : TypeaheadGridFilterAttribute
    {
        /// <summary>
        ///帐款类型 (TX021,TX006)
        /// </summary>
        public string CeAccountType { get; set; }

        /// <summary>
        /// 包含停用  (Y,N)
        /// </summary>
        public bool CeIncludeDisable { get; set; }

        public CeAccountTaGridFilterAttribute(string directive = "ce-account-ta-grid", string typeaheadTemplateAction = "AccountGrid")
        {
            Directive = directive;
            TypeaheadTemplateAction = typeaheadTemplateAction;
        }
        protected override void BuildCustomParameters(Dictionary<string, object> customParameters)
        {
            // Null type sends no key; an empty string is still sent.
            if (CeAccountType != null)
                customParameters.Add("ce-account-type", CeAccountType);

            if (CeIncludeDisable)
                customParameters.Add("ce-include-disable", "Y");
        }
    }
    /// <summary>
    /// Custom Stock TypeaheadGrid data annotation attribute
    /// </summary>
    public class CeStockTaGridFilterAttribute : TypeaheadGridFilterAttribute
    {
        /// <summary>
        /// 包含停用  (Y,N)
        /// </summary>
        public bool CeIncludeDisable { get; set; }
        public bool CeFilterItemType { get; set; }

        public string ITEMTYPE { get; set; }

        public CeStockTaGridFilterAttribute(string directive = "ce-stock-ta-grid", string typeaheadTemplateAction = "SalesOrderStockGridWithoutAvlbl")
        {
            Directive = directive;
            TypeaheadTemplateAction = typeaheadTemplateAction;
        }
        protected override void BuildCustomParameters(Dictionary<string, object> customParameters)
        {
            if (CeIncludeDisable)
                customParameters.Add("ce-include-disable", "Y");
            // item-type is added alongside the flag even when ITEMTYPE is null.
            if (CeFilterItemType)
            {
                customParameters.Add("ce-filter-item-type", "Y");
                customParameters.Add("item-type", ITEMTYPE);
            }
        }
    }
    /// <summary>
    /// Custom Area TypeaheadGrid data annotation attribute
    /// </summary>
    public class CeAreaTaGridFilterAttribute : TypeaheadGridFilterAttribute
    {
        public CeAreaTaGridFilterAttribute(string directive = "ce-area-ta-grid", string typeaheadTemplateAction = "AreaGrid")
        {
            Directive = directive;
            TypeaheadTemplateAction = typeaheadTemplateAction;
        }
    }
    /// <summary>
    /// Custom Term TypeaheadGrid data annotation attribute 条件TypeaheadGrid
    /// </summary>
    public class CeTermTaGridFilterAttribute : TypeaheadGridFilterAttribute
    {
        public CeTermTaGridFilterAttribute(string directive = "ce-term-ta-grid", string typeaheadTemplateAction = "TermGrid")
        {
            Directive = directive;
            TypeaheadTemplateAction = typeaheadTemplateAction;
        }
    }


    /// <summary>
    /// Custom Cusrep TypeaheadGrid data annotation attribute
    /// </summary>
    public class CeCusrepTaGridFilterAttribute : TypeaheadGridFilterAttribute
    {
        public CeCusrepTaGridFilterAttribute(string directive = "ce-cusrep-ta-grid", string typeaheadTemplateAction = "CusrepGrid")
        {
            Directive = directive;
            TypeaheadTemplateAction = typeaheadTemplateAction;
        }
    }


    /// <summary>
    /// Custom Product TypeaheadGrid data annotation attribute
    /// </summary>
    public class CeProductTaGridFilterAttribute : TypeaheadGridFilterAttribute
    {
        public CeProductTaGridFilterAttribute(string directive = "ce-product-ta-grid", string typeaheadTemplateAction = "ProductGrid")
        {
            Directive = directive;
            TypeaheadTemplateAction = typeaheadTemplateAction;
        }
    }

    /// <summary>
    /// Custom StockBrand TypeaheadGrid data annotation attribute
    /// </summary>
    public class CeStockBrandGridFilterAttribute : TypeaheadGridFilterAttribute
    {
        public CeStockBrandGridFilterAttribute(string directive = "ce-stock-brand-ta-grid", string typeaheadTemplateAction = "StockBrandGrid")
        {
            this.Directive = directive;
            this.TypeaheadTemplateAction = typeaheadTemplateAction;
        }
    }

    /// <summary> 
    /// Custom Rental TypeaheadGrid data annotation attribute
    /// </summary>
    public class CeRentalTaGridFilterAttribute : TypeaheadGridFilterAttribute
    {
        /// <summary>
        /// This default directive has a capital R, unlike the other directive names.
        /// </summary>
        public CeRentalTaGridFilterAttribute(string directive = "ce-Rental-ta-grid", string typeaheadTemplateAction = "RentalGrid")
        {
            Directive = directive;
            TypeaheadTemplateAction = typeaheadTemplateAction;
        }
    }

    /// <summary>
    /// Custom RentalType TypeaheadGrid data annotation attribute
    /// </summary>
    public class CeRentalTypeTaGridFilterAttribute : TypeaheadGridFilterAttribute
    {
        public CeRentalTypeTaGridFilterAttribute(string directive = "ce-rental-type-ta-grid", string typeaheadTemplateAction = "RentalType")
        {
            Directive = directive;
            TypeaheadTemplateAction = typeaheadTemplateAction;
        }
    }

    /// <summary>
    /// Custom Filter creator base data annotation attribute
    /// </summary>
    public abstract class CustomSourceFilterAttribute : Attribute, BaseFilterAttribute
    {
        /// <summary>
        /// Set by callers for LoadCustomSource to use; the base class never reads them.
        /// </summary>
        public string UserNo { get; set; }
        public string CompNo { get; set; }

        public CustomSourceFilterAttribute(CodeFilterTypes codeFilterType = CodeFilterTypes.CodeNo, CodeFormatTypes codeFormatType = CodeFormatTypes.CodeNoAndName, bool enabledAllOption = true)
        {
            this.CodeFilterType = codeFilterType;
            this.CodeFormatType = codeFormatType;
            this.EnabledAllOption = enabledAllOption;
        }

        /// <summary>
        /// 代码搜索方式(单, 多, 包含, 不包含) 
        /// </summary>
        public CodeFilterTypes CodeFilterType
        {
            get;
            set;
        }

        /// <summary>
        /// 代码搜索方式(单, 多, 包含, 不包含) 
        /// </summary>
        public CodeFormatTypes CodeFormatType
        {
            get;
            set;
        }

        /// <summary>
        /// 多选下拉框控件是否启用全部选项
        /// </summary>
        public bool EnabledAllOption
        {
            get;
            set;
        }

        /// <summary>
        /// Each subclass supplies the option list for its filter.
        /// </summary>
        public abstract List<TextValueDto> LoadCustomSource();
    }

    /// <summary>
    /// Marks an attribute as a query filter
    /// </summary>
    public interface BaseFilterAttribute
    {
    }

    /// <summary>
    /// 代码搜索方式
    /// </summary>
    public enum CodeFilterTypes
    {
        CodeNo
    }

    /// <summary>
    /// 代码显示方式
    /// </summary>
    public enum CodeFormatTypes
    {
        CodeNoAndName
    }
}
