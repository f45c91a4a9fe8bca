/*
 * Exception whose localized message embeds an object display name and a workbook path; thrown when
 * an uploaded xlsx row fails validation.
 */
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.TRM.Properties;

namespace Valvofen.Client.TRM.Exceptions
{
    public class InvalidXlsxFileException : ValvofenException
    {
        public InvalidXlsxFileException(string trm, string filePath)
        : base(string.Format(Resources.Exception_InvalidXlsxFile, trm, filePath))
        {
        }
    }
}
