/*
 * An exception whose message is the localized InvalidTypeForLevel resource text, formatted with
 * the parent name first and the child name second.
 */
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.MassUploadDownloadDocuments.Properties;

namespace Valvofen.Client.MassUploadDownloadDocuments.Exceptions
{
    public class InvalidTypeForLevelException : ValvofenException
    {
        public InvalidTypeForLevelException(string parent, string child)
            : base(string.Format(Resources.Exception_InvalidTypeForLevel, parent, child))
        {
        }
    }
}
