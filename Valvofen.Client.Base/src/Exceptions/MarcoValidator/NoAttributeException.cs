/*
 * Exception whose message fills the NoAttribute resource with the macro as {0} and the part number
 * as {1}.
 */
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions.MarcoValidator
{
    public class NoAttributeException : ValvofenException
    {
        public NoAttributeException(string macro, int partNumber) : base(string.Format(
            Resources.Exception_MarcoValidator_NoAttribute, macro, partNumber))
        { }
    }
}
