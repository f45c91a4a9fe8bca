/*
 * Exception whose message is the Exception_InvalidXlsxFile resource template with the offending
 * file path filled in.
 */
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.CRS.Properties;

namespace Valvofen.Client.CRS.Exceptions
{
    public class InvalidXlsxFileException : ValvofenException
    {
        #region Конструкторы

        /// <summary>
        /// The path fills the template placeholder; a null path is formatted as empty text.
        /// </summary>
        public InvalidXlsxFileException (string filePath)
            : base(string.Format(Resources.Exception_InvalidXlsxFile, filePath))
        {
           
        }
         
        #endregion
    }
}
