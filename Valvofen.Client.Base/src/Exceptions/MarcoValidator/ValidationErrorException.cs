/*
 * Exception whose message fills the ValidationError resource with the macro text as {0}.
 */
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions.MarcoValidator
{
    public class ValidationErrorException : ValvofenException
    {
        public ValidationErrorException(string macro) : base(string.Format(
            Resources.Exception_MarcoValidator_ValidationError, macro))
        { }
    }
}
