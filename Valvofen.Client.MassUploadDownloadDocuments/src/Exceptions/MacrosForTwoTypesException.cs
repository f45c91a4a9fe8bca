/*
 * An exception whose message is the localized MacrosForTwoTypes resource text, filled with the two
 * type names in the order they were passed.
 */
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.MassUploadDownloadDocuments.Properties;

namespace Valvofen.Client.MassUploadDownloadDocuments.Exceptions
{
    public class MacrosForTwoTypesException : ValvofenException
    {
        public MacrosForTwoTypesException(string firstType, string secondType)
            : base(string.Format(Resources.Exception_MacrosForTwoTypes, firstType, secondType))
        {
        }
    }
}
