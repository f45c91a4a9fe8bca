/*
 * Exception whose message fills the TypeHasNoAttribute resource with the macro as {0}, the part
 * number as {1} and the type title as {2}.
 */
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions.MarcoValidator
{
    public class TypeHasNoAttributeException : ValvofenException
    {
        public TypeHasNoAttributeException(string macro, int numberPart, string typeTitle) : base(
            string.Format(Resources.Exception_MarcoValidator_TypeHasNoAttribute, macro, numberPart, typeTitle))
        { }
    }
}
