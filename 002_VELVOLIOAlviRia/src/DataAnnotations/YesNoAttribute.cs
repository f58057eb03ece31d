/*
 * Accepts only Y or N in either case, and rejects null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace VELVOLIO.AlviRia.DataAnnotations
{
    /// <summary>
    /// Custom YesNo data annotation validation attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class YesNoAttribute : ValidationAttribute
    {
        public YesNoAttribute()
            : base()
        {
        }

        public override string FormatErrorMessage(string name)
        {
            if (ErrorMessage == null && ErrorMessageResourceName == null)
                return string.Format("The {0} field must be Y or N ", name);

            return base.FormatErrorMessage(name);
        }

        public override bool IsValid(object value)
        {
            // Unlike the numeric attributes here, null is invalid, so this attribute alone makes
            // the value required.
            if (value == null)
                return false;
            // The test is exact after upper-casing: "y" passes, but "Yes", " Y" and a boolean true
            // (text "True") fail.
            return value.ToString().ToUpper() == "N" || value.ToString().ToUpper() == "Y";
        }
    }
}
