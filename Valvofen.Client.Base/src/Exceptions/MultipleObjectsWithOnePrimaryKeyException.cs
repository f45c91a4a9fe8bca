/*
 * Exception whose message fills the Exception_MultipleObjectsWithOnePrimaryKey resource with the
 * parent's title as {0}.
 */
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions
{
    public class MultipleObjectsWithOnePrimaryKeyException : ValvofenException
    {
        public MultipleObjectsWithOnePrimaryKeyException(string parentTitle) : base(string.Format(Resources.Exception_MultipleObjectsWithOnePrimaryKey, parentTitle))
        { }
    }
}
