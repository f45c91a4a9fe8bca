/*
 * Exception built from the TypeNotFound resource. The part number fills {0} and the macro fills
 * {1}, the reverse of the parameter order.
 */
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions.MarcoValidator
{
    public class TypeNotFoundException : ValvofenException
    {
        public TypeNotFoundException(string macro, int partNumber) : base(
            string.Format(Resources.Exception_MarcoValidator_TypeNotFound, partNumber, macro))
        { }
    }
}
