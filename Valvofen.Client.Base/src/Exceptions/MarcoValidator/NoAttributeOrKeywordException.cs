/*
 * Exception whose message fills the NoAttributeOrKeyword resource with the macro as {0} and the
 * part number as {1}.
 */
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions.MarcoValidator
{
    public class NoAttributeOrKeywordException : ValvofenException
    {
        public NoAttributeOrKeywordException(string macro, int numberPart) : base(
            string.Format(Resources.Exception_MarcoValidator_NoAttributeOrKeyword, macro, numberPart))
        { }
    }
}
