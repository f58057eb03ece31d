using System.ComponentModel.DataAnnotations;

namespace VELVOLIO.AlviRia.DataAnnotations
{
    /// <summary>
    /// Custom Multi email data annotation regular expression attribute
    /// </summary>
    public class MultiEmailAttribute : RegularExpressionAttribute
    {
        private const string Address = @"[&a-zA-Z0-9_\-\.]+[@][&a-zA-Z0-9\-]+[.]+[&a-zA-Z0-9\-]+([.]+[&a-zA-Z0-9\-]+|)([.]+[&a-zA-Z0-9\-]+|)";

        /// <summary>
        /// Matches one or more addresses separated by a semicolon; up to three dot-separated parts
        /// after the @ are accepted, and '&amp;' is allowed in each part.
        /// </summary>
        public MultiEmailAttribute() : base("^" + Address + "(;" + Address + ")*$")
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
