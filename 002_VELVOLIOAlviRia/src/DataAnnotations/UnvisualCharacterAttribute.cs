/*
 * Rejects any string value that contains a tab character and shows a fixed message by default.
 */
using System.ComponentModel.DataAnnotations;

namespace VELVOLIO.AlviRia.DataAnnotations
{
    /// <summary>
    /// Custom UnvisualCharacter data annotation regular expression attribute
    /// </summary>
    public class UnvisualCharacterAttribute: RegularExpressionAttribute
    {
        /// <summary>
        /// Any string without a tab matches, including empty text and line breaks.
        /// </summary>
        public UnvisualCharacterAttribute():base(@"^[^\t]*$")
        {
        }

        public override string FormatErrorMessage(string name)
        {
            if (this.ErrorMessage == null && this.ErrorMessageResourceName == null)
                return "Please enter the correct value.";

            return base.FormatErrorMessage(name);
        }
    }
}
