/*
 * Exception whose localized message embeds an attribute title; UploadTRMService throws it for an
 * out-of-range table start row.
 */
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.TRM.Properties;

namespace Valvofen.Client.TRM.Exceptions
{
    public class ExcelRowNumberException : ValvofenException
    {
        public ExcelRowNumberException(string attributeTitle)
        : base(string.Format(Resources.Exception_ExcelRowNumber, attributeTitle))
        {
        }
    }
}
