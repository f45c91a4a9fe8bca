/*
 * Exception built from the TypeFromConfigurationNotFound resource. The part number fills {0} and
 * the macro fills {1}, the reverse of the parameter order.
 */
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions.MarcoValidator
{
    public class TypeFromConfigurationNotFoundException : ValvofenException
    {
        public TypeFromConfigurationNotFoundException(string macro, int numberPart) : base(
            string.Format(Resources.Exception_MarcoValidator_TypeFromConfigurationNotFound, numberPart, macro))
        { }
    }
}
