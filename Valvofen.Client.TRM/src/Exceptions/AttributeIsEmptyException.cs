/*
 * Exception whose message is a localized resource string with the given attribute title formatted
 * into it.
 */
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.TRM.Properties;

namespace Valvofen.Client.TRM.Exceptions
{
    public class AttributeIsEmptyException : ValvofenException
    {
        public AttributeIsEmptyException(string attributeTitle)
        : base(string.Format(Resources.Exception_AttributeIsEmpty, attributeTitle))
        {
        }
    }
}
