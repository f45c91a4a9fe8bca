/*
 * Parameterless exception whose message is one fixed localized resource string; it carries no
 * other data.
 */
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.TRM.Properties;

namespace Valvofen.Client.TRM.Exceptions
{
    public class EMailTemplateFileNotFoundException : ValvofenException
    {
        public EMailTemplateFileNotFoundException()
        : base(Resources.Exception_EMailTemplateFileNotFound)
        {
        }
    }
}
