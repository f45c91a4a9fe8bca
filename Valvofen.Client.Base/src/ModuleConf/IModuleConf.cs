/*
 * Read-only configuration: a project type name, a document type name and the MDR table document
 * types.
 */
using System.Collections.Generic;

namespace Valvofen.Client.Base.ModuleConf
{
    public interface IModuleConf
    {
        string ProjectTypeName { get; }
        string DocumentTypeName { get; }
        IReadOnlyList<string> MDRTableDocumentTypes { get; }
    }
}
