/*
 * Wraps a Pilot type together with flags for filters and column use, plus the attribute filter
 * models the repository builds for it. IgnoreTypes is a static set of type names that is shared
 * across all instances.
 */
using System.Collections.Generic;
using Ascon.Pilot.SDK;
using Valvofen.Client.MassUploadDownloadDocuments.Models.Attributes;
using Valvofen.Client.MassUploadDownloadDocuments.ValueConverters;

namespace Valvofen.Client.MassUploadDownloadDocuments.Models
{
    public class TypeInfo
    {
        public static ISet<string> IgnoreTypes { get; } = new HashSet<string>
        {
            "doc_remarksFolder",
            "valvofen_workflow_triggers_folder",
            "valvofen_document_crs",
            "valvofen_document_trm",
        };

        public IType Type { get; }

        public string Title => Type.Title;

        public bool IsEnabledFilters { get; }

        public bool AvailableAsColumns { get; }

        public IReadOnlyCollection<IAttributeModel> AttributeModels { get; }

        public TypeInfo(IObjectsRepository objectsRepository, IType type, bool isEnabledFilters, bool availableAsColumns)
        {
            Type = type;
            IsEnabledFilters = isEnabledFilters;
            AvailableAsColumns = availableAsColumns;
            // Passes this before AttributeModels is assigned. Type and both flags are already set
            // at that point, but AttributeModels is still null during the call.
            AttributeModels = objectsRepository.ToAttributeModels(this);
        }
    }
}
