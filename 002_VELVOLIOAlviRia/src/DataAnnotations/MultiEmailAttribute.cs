using System.ComponentModel.DataAnnotations;

namespace VELVOLIO.AlviRia.DataAnnotations
{
    /// <summary>
    /// Custom Multi email data annotation regular expression attribute
    /// </summary>
    public class MultiEmailAttribute : RegularExpressionAttribute
    {
        /// <summary>
        /// Matches one address only despite the semicolon message; up to three dot-separated parts
        /// after the @ are accepted, and '&amp;' is allowed in each part.
        /// </summary>
        public MultiEmailAttribute() : base(@"^[&a-zA-Z0-9_\-\.]+[@][&a-zA-Z0-9\-]+[.]+[&a-zA-Z0-9\-]+([.]+[&a-zA-Z0-9\-]+|)([.]+[&a-zA-Z0-9\-]+|)$")
        {
        }

        public override string FormatErrorMessage(string name)
        {
            if (this.ErrorMessage == null && this.ErrorMessageResourceName == null)
                return "Please enter the correct email and separated by a semicolon.";


            return base.FormatErrorMessage(name);
        }
    }
}
