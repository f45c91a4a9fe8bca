/*
 * Exception whose message fills the Exception_MissingFileBody resource with the file name as {0}.
 */
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions
{
    public class MissingFileBodyException : ValvofenException
    {
        public MissingFileBodyException(string fileName) : base(string.Format(Resources.Exception_MissingFileBody, fileName))
        { }
    }
}
