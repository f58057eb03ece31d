/*
 * Validates that a value converts to int and, unless AllowNegative is set, is not negative. Null
 * counts as valid, and the default error message is built from ValidateName.
 */
using VELVOLIO.AlviRia.Core;
using System.ComponentModel.DataAnnotations;

namespace VELVOLIO.AlviRia.DataAnnotations
{
    /// <summary>
    /// Custom Integer data annotation attribute
    /// </summary>
    public class IntegerAttribute : ValidationAttribute
    {
        public string ValidateName { get; set; }

        public bool AllowNegative { get; set; }

        public IntegerAttribute(string validateName = "Integer")
        {
            this.ValidateName = validateName;
        }

        /// <summary>
        /// For example, property "Qty" with ValidateName "Quantity" gives "The Qty field is not a
        /// valid Quantity".
        /// </summary>
        public override string FormatErrorMessage(string name)
        {
            if (ErrorMessage == null && ErrorMessageResourceName == null)
                return string.Format("The {0} field is not a valid " + ValidateName, name);

            return base.FormatErrorMessage(name);
        }

        public override bool IsValid(object value)
        {
            // Null passes, so a required value also needs [Required].
            if (value == null)
                return true;

            // A null result from the conversion makes the value invalid.
            object conval = TypeConverterHelper.TryConvert<int>(value);

            // A negative value is valid only with AllowNegative.
            return conval != null && (AllowNegative || (int)conval >= 0);
        }
    }

    /// <summary>
    /// Custom Quantity data annotation attribute
    /// </summary>
    public class QuantityAttribute : IntegerAttribute
    {
        /// <summary>
        /// Changes only the name in the message; negatives are still rejected by default.
        /// </summary>
        public QuantityAttribute()
            : base("Quantity")
        { }
    }

}
