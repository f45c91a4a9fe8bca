/*
 * Exception whose message fills the NoElementBookAttribute resource with the macro as {0} and the
 * part number as {1}.
 */
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions.MarcoValidator
{
    public class NoElementBookAttributeException: ValvofenException
    {
        public NoElementBookAttributeException(string macro, int numberPart) : base(
            string.Format(Resources.Exception_MarcoValidator_NoElementBookAttribute, macro, numberPart))
        { }
    }
}
