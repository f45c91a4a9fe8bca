/*
 * Exception whose message fills the Exception_ReferenceBookItemNotFound resource with the
 * attribute as {0} and the column as {1}.
 */
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions
{
    public class ReferenceBookItemNotFoundException : ValvofenException
    {
        public ReferenceBookItemNotFoundException(string attribute, int column) : base(string.Format(Resources.Exception_ReferenceBookItemNotFound, attribute, column))
        { }
    }
}
