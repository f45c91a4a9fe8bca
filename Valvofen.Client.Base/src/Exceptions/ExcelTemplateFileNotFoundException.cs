/*
 * Exception whose message fills the Exception_ExcelTemplateFileNotFound resource with the template
 * name as {0}.
 */
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions
{
    public class ExcelTemplateFileNotFoundException : ValvofenException
    {
        public ExcelTemplateFileNotFoundException(string templateName) : base(string.Format(Resources.Exception_ExcelTemplateFileNotFound, templateName))
        { }
    }
}
