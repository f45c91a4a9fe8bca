/*
 * Exception whose message fills the Exception_ExcelImport_RequiredColumn resource with the column
 * number as {0}.
 */
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions.ExcelImport
{
    public class RequiredColumnException : ValvofenException
    {
        public RequiredColumnException(int columnNumber) : base(string.Format(Resources.Exception_ExcelImport_RequiredColumn, columnNumber))
        { }
    }
}
