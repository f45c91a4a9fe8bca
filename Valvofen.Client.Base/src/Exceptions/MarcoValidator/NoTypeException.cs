/*
 * Exception whose message fills the NoType resource with the macro as {0} and the part number as
 * {1}.
 */
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions.MarcoValidator
{
    public class NoTypeException : ValvofenException
    {
        public NoTypeException(string macro, int numberPart) : base(string.Format(
            Resources.Exception_MarcoValidator_NoType, macro, numberPart))
        { }
    }
}
