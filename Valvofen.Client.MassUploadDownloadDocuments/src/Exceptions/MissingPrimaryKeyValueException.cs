/*
 * An exception with no arguments that carries the localized MissingPrimaryKeyValue resource text
 * unchanged as its message.
 */
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.MassUploadDownloadDocuments.Properties;

namespace Valvofen.Client.MassUploadDownloadDocuments.Exceptions
{
    public class MissingPrimaryKeyValueException : ValvofenException
    {
        public MissingPrimaryKeyValueException()
            : base(Resources.Exception_MissingPrimaryKeyValue)
        {
        }
    }
}
