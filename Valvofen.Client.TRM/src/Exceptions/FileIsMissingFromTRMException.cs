/*
 * Exception whose localized message embeds a file extension; UploadTRMService throws it with
 * "xlsx" or "zip" when that attachment is absent.
 */
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.TRM.Properties;

namespace Valvofen.Client.TRM.Exceptions
{
    public class FileIsMissingFromTRMException : ValvofenException
    {
        public FileIsMissingFromTRMException(string fileExt)
        : base(string.Format(Resources.Exception_FileIsMissingFromTRM, fileExt))
        {
        }
    }
}
