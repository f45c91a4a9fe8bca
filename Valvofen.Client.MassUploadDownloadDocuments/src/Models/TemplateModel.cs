/*
 * Wraps a stored template data object and reads its name and JSON configuration once, on
 * construction. It passes update and removal requests on to FilterService. Templates compare equal
 * by name only.
 */
using System;
using Ascon.Pilot.SDK;
using Valvofen.Client.MassUploadDownloadDocuments.Models.Json;
using Valvofen.Client.MassUploadDownloadDocuments.Services;

namespace Valvofen.Client.MassUploadDownloadDocuments.Models
{
    public class TemplateModel : IEquatable<TemplateModel>
    {
        private readonly IDataObject _template;

        public TemplateModel(IDataObject template)
        {
            _template = template;

            // A missing attribute leaves Name null, and a value that is not a string makes the
            // cast throw.
            if (_template.Attributes.TryGetValue("name", out var name))
            {
                Name = (string)name;
            }

            if (_template.Attributes.TryGetValue("configuration", out var configuration))
            {
                // Parsed only here; after construction, Configuration changes only through
                // UpdateTemplate.
                Configuration = TemplateConfiguration.FromJson((string)configuration);
            }
        }

        public void UpdateTemplate(FilterService filterService, FilterModel filterModel)
        {
            Configuration = filterService.UpdateTemplate(_template, filterModel);
        }

        public void RemoveTemplate(FilterService filterService)
        {
            filterService.RemoveTemplate(_template);
        }

        public bool Equals(TemplateModel other)
        {
            // Two templates that both lack a name count as equal, which matches the zero hash
            // below.
            return other != null && string.Equals(Name, other.Name);
        }

        public override bool Equals(object obj) => obj != null && Equals(obj as TemplateModel);

        public override int GetHashCode()
        {
            if (Name == null)
            {
                return 0;
            }

            return Name.GetHashCode();
        }

        public string Name { get; }

        public TemplateConfiguration Configuration { get; private set; }
    }
}
