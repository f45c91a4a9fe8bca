/*
 * Parameterless exception whose message is one fixed localized resource string, separate from the
 * file-not-found variant's.
 */
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.TRM.Properties;

namespace Valvofen.Client.TRM.Exceptions
{
    public class EMailTemplateNotFoundException : ValvofenException
    {
        public EMailTemplateNotFoundException()
        : base(Resources.Exception_EMailTemplateNotFound)
        {
        }
    }
}
