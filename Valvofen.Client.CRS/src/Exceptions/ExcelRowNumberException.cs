/*
 * Exception whose message is the Exception_ExcelRowNumber resource template with the given
 * attribute title filled in.
 */
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.CRS.Properties;

namespace Valvofen.Client.CRS.Exceptions
{
    public class ExcelRowNumberException : ValvofenException
    {
        #region Конструкторы

        /// <summary>
        /// The title fills the template placeholder; a null title is formatted as empty text.
        /// </summary>
        public ExcelRowNumberException (string attributeTitle) 
            : base(string.Format(Resources.Exception_ExcelRowNumber, attributeTitle))
        {
        }

        #endregion
    }
}
