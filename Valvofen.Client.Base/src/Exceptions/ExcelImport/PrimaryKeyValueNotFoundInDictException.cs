/*
 * Exception whose message fills the Exception_ExcelImport_PrimaryKeyValueNotFoundInDict resource
 * with the type string as {0}.
 */
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions.ExcelImport
{
    public class PrimaryKeyValueNotFoundInDictException : ValvofenException
    {
        public PrimaryKeyValueNotFoundInDictException(string type) : base(string.Format(Resources.Exception_ExcelImport_PrimaryKeyValueNotFoundInDict, type))
        { }
    }
}
