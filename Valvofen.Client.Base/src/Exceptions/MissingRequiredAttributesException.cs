/*
 * Exception listing missing attributes. The names are joined with ", " into {0} and the type fills
 * {1}; for example, ["a", "b"] becomes "a, b".
 */
using Valvofen.Client.Base.Properties;
using System.Collections.Generic;

namespace Valvofen.Client.Base.Exceptions
{
    public class MissingRequiredAttributesException : ValvofenException
    {
        public MissingRequiredAttributesException(string type, IEnumerable<string> missingAttributes) : base(string.Format(Resources.Exception_MissingRequiredAttributes, string.Join(", ", missingAttributes), type))
        { }
    }
}
