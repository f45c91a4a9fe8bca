/*
 * Exception whose message fills the InvalidNumberOfParts resource with the macro as {0} and the
 * end part number as {1}.
 */
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions.MarcoValidator
{
    public class InvalidNumberOfPartsException : ValvofenException
    {
        public InvalidNumberOfPartsException(string macro, int numberEndPart) : base(
            string.Format(Resources.Exception_MarcoValidator_InvalidNumberOfParts, macro, numberEndPart))
        { }
    }
}
