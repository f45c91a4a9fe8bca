/*
 * Exception whose message fills the Exception_ExcelImport_PrimaryKeyValueNotFoundInObj resource
 * with the type as {0} and the object's display name as {1}.
 */
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions.ExcelImport
{
    public class PrimaryKeyValueNotFoundInObjException : ValvofenException
    {
        public PrimaryKeyValueNotFoundInObjException(string type, string objectDisplayName) : base(string.Format(Resources.Exception_ExcelImport_PrimaryKeyValueNotFoundInObj, type, objectDisplayName))
        { }
    }
}
