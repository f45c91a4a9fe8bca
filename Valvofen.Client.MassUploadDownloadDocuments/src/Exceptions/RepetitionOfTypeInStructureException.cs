/*
 * An exception whose message is the localized RepetitionOfTypeInStructure resource text, formatted
 * with the one type name that was passed in.
 */
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.MassUploadDownloadDocuments.Properties;

namespace Valvofen.Client.MassUploadDownloadDocuments.Exceptions
{
    public class RepetitionOfTypeInStructureException : ValvofenException
    {
        public RepetitionOfTypeInStructureException(string typeName)
            :base(string.Format(Resources.Exception_RepetitionOfTypeInStructure, typeName))
        {
        }
    }
}
