/*
 * Exception built from the IncorrectAttributeConfiguration resource. The part number fills {0} and
 * the macro fills {1}, the reverse of the constructor's parameter order.
 */
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions.MarcoValidator
{
    public class IncorrectAttributeConfigurationException : ValvofenException
    {
        public IncorrectAttributeConfigurationException(string macro, int numberPart) : base(
            string.Format(Resources.Exception_MarcoValidator_IncorrectAttributeConfiguration, numberPart, macro))
        { }
    }
}
