/*
 * Settings that are serialized with System.Text.Json. They hold filter values as a dictionary of
 * string dictionaries, a list of column definitions, and flags. IgnoreNullValues skips null
 * properties when writing. When reading, it leaves a property's initializer in place if the JSON
 * value is null.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Valvofen.Client.MassUploadDownloadDocuments.Models.Json
{
    public class TemplateConfiguration
    {
        /// <summary>
        /// Both collections start empty, not null, so a new instance can be used and serialized
        /// right away.
        /// </summary>
        public IDictionary<string, IDictionary<string, string>> Filters { get; set; } =
            new Dictionary<string, IDictionary<string, string>>();

        public IList<TemplateColumnConfiguration> Columns { get; set; } = new List<TemplateColumnConfiguration>();

        public bool ReservedParentIdAttribute { get; set; }
        public bool IsSourceFile { get; set; }
        public bool IsFilesFromLinksTab { get; set; }
        public bool IsFilesFromFilesTab { get; set; }
        public bool IsFilesTabAllFormats { get; set; }

        public override string ToString() =>
            JsonSerializer.Serialize(this, new JsonSerializerOptions {IgnoreNullValues = true});
        public static TemplateConfiguration FromJson(string json) =>
            JsonSerializer.Deserialize<TemplateConfiguration>(json, new JsonSerializerOptions {IgnoreNullValues = true});
    }

    public class TemplateColumnConfiguration
    {
        public string Type { get; set; }
        public string Attribute { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Null means the column has no sort position.
        /// </summary>
        public int? SortNumber { get; set; }
        /// <summary>
        /// Without an enum converter, this is written as a number; for example, Descending is
        /// written as 2.
        /// </summary>
        public Enums.SortDirections SortDirections { get; set; }
    }
}
