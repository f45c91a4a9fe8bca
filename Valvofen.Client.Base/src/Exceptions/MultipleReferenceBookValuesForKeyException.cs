/*
 * Exception whose message fills the Exception_MultipleReferenceBookValuesForKey resource with the
 * column as {0} and the value as {1}.
 */
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions
{
    public class MultipleReferenceBookValuesForKeyException : ValvofenException
    {
        public MultipleReferenceBookValuesForKeyException(int column, string value) : base(string.Format(Resources.Exception_MultipleReferenceBookValuesForKey, column, value))
        { }
    }
}
