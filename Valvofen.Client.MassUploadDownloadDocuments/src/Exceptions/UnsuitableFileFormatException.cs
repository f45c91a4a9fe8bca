/*
 * An exception whose message is the localized UnsuitableFileFormat resource text, formatted with
 * the file extension that was passed in.
 */
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.MassUploadDownloadDocuments.Properties;

namespace Valvofen.Client.MassUploadDownloadDocuments.Exceptions
{
    public class UnsuitableFileFormatException : ValvofenException
    {
        public UnsuitableFileFormatException(string currentExt)
            : base(string.Format(Resources.Exception_UnsuitableFileFormat, currentExt))
        { }
    }
}
