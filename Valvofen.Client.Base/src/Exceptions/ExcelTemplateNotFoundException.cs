/*
 * Exception whose message fills the Exception_ExcelTemplateNotFound resource with the template
 * name as {0}.
 */
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Exceptions
{
    public class ExcelTemplateNotFoundException : ValvofenException
    {
        public ExcelTemplateNotFoundException(string templateName) : base(string.Format(Resources.Exception_ExcelTemplateNotFound, templateName))
        { }
    }
}
