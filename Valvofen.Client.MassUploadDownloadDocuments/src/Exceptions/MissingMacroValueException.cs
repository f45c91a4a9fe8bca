/*
 * An exception whose message inserts one macro into the localized MissingMacroValue text. The
 * macro is the text MacroManager.BuildMacro builds from the type and attribute names.
 */
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.Base.Managers;
using Valvofen.Client.MassUploadDownloadDocuments.Properties;

namespace Valvofen.Client.MassUploadDownloadDocuments.Exceptions
{
    public class MissingMacroValueException : ValvofenException
    {
        public MissingMacroValueException(string type, string attribute)
            : base(string.Format(Resources.Exception_MissingMacroValue, MacroManager.BuildMacro(type, attribute)))
        {
        }
    }
}
