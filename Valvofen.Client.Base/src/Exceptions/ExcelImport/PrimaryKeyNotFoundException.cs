/*
 * Exception whose message fills the Exception_ExcelImport_PrimaryKeyNotFound resource with the
 * type string as {0}.
 */
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions.ExcelImport
{
    public class PrimaryKeyNotFoundException : ValvofenException
    {
        public PrimaryKeyNotFoundException(string type) : base(string.Format(
            Resources.Exception_ExcelImport_PrimaryKeyNotFound, type))
        { }
    }
}
