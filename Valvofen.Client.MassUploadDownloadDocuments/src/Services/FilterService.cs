/*
 * Wraps Pilot SDK dialogs and object storage for a document filter: it lets the user pick
 * reference-book objects or an organisation unit, and it loads, creates, updates and deletes saved
 * filter templates. Templates are objects of type "valvofen_filter_template" placed directly under
 * the root object, with "name", "type" and "configuration" attributes. CreateTemplateConfiguration
 * turns a FilterModel into the configuration text stored on them. Each write method queues its
 * change on the shared object modifier and then calls Apply.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.Extensions;
using Valvofen.Client.Base.Loaders;
using Valvofen.Client.Base.Models.Xml;
using Valvofen.Client.MassUploadDownloadDocuments.Models;
using Valvofen.Client.MassUploadDownloadDocuments.Models.Attributes;
using Valvofen.Client.MassUploadDownloadDocuments.Models.Json;


namespace Valvofen.Client.MassUploadDownloadDocuments.Services {
    public class FilterService {
        public IPilotDialogService PilotDialogService { get; }
        public IObjectsRepository ObjectsRepository { get; }
        public IFileProvider FileProvider { get; }
        /// <summary>
        /// Shared by every write method; changes queued on it take effect only when Apply is
        /// called.
        /// </summary>
        private readonly IObjectModifier _objectModifier;

        public FilterService(
            IPilotDialogService pilotDialogService,
            IObjectsRepository objectsRepository,
            IObjectModifier objectModifier,
            IFileProvider fileProvider
        ) {
            _objectModifier = objectModifier;
            PilotDialogService = pilotDialogService;
            ObjectsRepository = objectsRepository;
            FileProvider = fileProvider;
        }
        
        public bool ShowReferenceBookDialog(IAttribute attribute, out IReadOnlyList<IDataObject> selectedObjects) {
            var configurationXml = ConfigurationXml.Deserialize(attribute.Configuration2());
            var originalXml = configurationXml.ElementBook.OriginalXml;

            // Inserts the attribute just before the last two characters, so it assumes the XML
            // ends with a self-closing "/>", e.g. "<Book/>" becomes "<Book Kind=\"Object\"/>"; a
            // string shorter than two characters makes Insert throw.
            var xml = originalXml.Insert(originalXml.Length - 2, " Kind=\"Object\"");
            var pilotDialogOptions = PilotDialogService.NewOptions()
                .WithAllowMultiSelect(configurationXml.ElementBook.AllowMultiSelect)
                .WithAllowChecking(true);
            // The result is copied into a list, and true is returned only when at least one object
            // was chosen.
            selectedObjects = PilotDialogService.ShowReferenceBookDialog(xml, null, pilotDialogOptions).ToList();
            return selectedObjects.Count > 0;
        }

        /// <summary>
        /// Single selection only; returns true when the user chose a unit.
        /// </summary>
        public bool ShowOrgUnitDialog(out IReadOnlyList<IOrganisationUnit> selectedOrgUnits) {
            var pilotDialogOptions = PilotDialogService.NewOptions()
                .WithAllowMultiSelect(false)
                .WithAllowChecking(true);
            selectedOrgUnits = PilotDialogService.ShowPositionSelectorDialog(pilotDialogOptions).ToList();
            return selectedOrgUnits.Count > 0;
        }

        public async Task<IEnumerable<TemplateModel>> LoadTemplates(string forType) {
            var objectLoader = new DataObjectLoader(ObjectsRepository);
            // Templates live only among the root's direct children, so the root is loaded first
            // and its first result is used.
            var root = (await objectLoader.Load(SystemObjectIds.RootObjectId)).First();
            // Keeps only children whose type is the template type and whose "type" attribute is a
            // string equal to forType; a missing attribute excludes the child.
            var filterTemplates = await objectLoader.Load(root.Children, ts => "valvofen_filter_template".Equals(ts.Type.Name) && ts.Attributes.TryGetValue("type", out var type) && forType.Equals(type));
            // Lazy projection: each TemplateModel is built when the result is enumerated.
            return filterTemplates.Select(ts => new TemplateModel(ts));
        }

        public TemplateModel CreateTemplate(string forType, string templateName, FilterModel filterModel) {
            var type = ObjectsRepository.GetType("valvofen_filter_template");
            
            // Created under the root so that LoadTemplates finds it later.
            var builder = _objectModifier.Create(SystemObjectIds.RootObjectId, type)
                .SetAttribute("name", templateName)
                .SetAttribute("type", forType)
                .SetAttribute("configuration", CreateTemplateConfiguration(filterModel).ToString());

            _objectModifier.Apply();

            return new TemplateModel(builder.DataObject);
        }

        public TemplateConfiguration UpdateTemplate(IDataObject template, FilterModel filterModel) {
            var templateConfiguration = CreateTemplateConfiguration(filterModel);
            // Only the configuration is replaced; the name and "type" attributes are kept.
            _objectModifier.Edit(template)
                .SetAttribute("configuration", templateConfiguration.ToString());

            _objectModifier.Apply();

            return templateConfiguration;
        }

        public void RemoveTemplate(IDataObject template) {
            // Deleted permanently, not moved to the recycle bin.
            _objectModifier.DeletePermanently(template.Id);
            _objectModifier.Apply();
        }
        
        private static TemplateConfiguration CreateTemplateConfiguration(FilterModel filterModel) {
            var conf = new TemplateConfiguration();
            foreach (var type in filterModel.Types) {
                IDictionary<string, string> attributes = new Dictionary<string, string>();
                
                foreach (var attributeModel in type.AttributeModels) {
                    // Only attributes that yield a JSON value are stored; Add throws if two
                    // attribute models share a name within one type.
                    if (attributeModel.GetJsonValue(out var value)) {
                        attributes.Add(attributeModel.Attribute.Name, value);
                    }
                }
                
                // Types with no stored values are left out of the filters.
                if (attributes.Count > 0) {
                    conf.Filters.Add(type.Type.Name, attributes);
                }
            }

            conf.ReservedParentIdAttribute = filterModel.ReservedParentIdAttribute;
            conf.IsSourceFile = filterModel.IsSourceFile;
            conf.IsFilesFromFilesTab = filterModel.IsFilesFromFilesTab;
            conf.IsFilesFromLinksTab = filterModel.IsFilesFromLinksTab;
            conf.IsFilesTabAllFormats = filterModel.IsFilesTabAllFormats;
            
            // Columns are copied in list order, together with their sort number and direction.
            foreach (var col in filterModel.Columns) {
                conf.Columns.Add(new TemplateColumnConfiguration {
                    Type = col.Type.Name,
                    Attribute = col.Attribute.Name,
                    DisplayName = col.AttributeDisplay,
                    SortNumber = col.SortNumber,
                    SortDirections = col.SelectedSortDirection
                });
            }

            return conf;
        }
    }
}
