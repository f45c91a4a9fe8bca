/*
 * Holds the export filter state: the selected object type and its reachable descendant types,
 * their attribute filter models, the output columns, the file-source flags and the target xlsx
 * path. The constructor walks the type tree depth first from the selected type and fills Types and
 * AttributesByType in discovery order, so the selected type comes first. LoadFromTemplate later
 * overwrites the filter values, flags and columns from a saved template. It keeps only columns
 * whose type and non-service attribute exist in the tree built here.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.ModuleConf;
using Valvofen.Client.MassUploadDownloadDocuments.Enums;
using Valvofen.Client.MassUploadDownloadDocuments.Models.Attributes;
using Valvofen.Client.MassUploadDownloadDocuments.Models.Json;
using Valvofen.Client.MassUploadDownloadDocuments.Services;
using Prism.Mvvm;

namespace Valvofen.Client.MassUploadDownloadDocuments.Models
{
    public class FilterModel : BindableBase
    {
        private readonly string _documentTypeName;
        /// <summary>
        /// Keyed by type name rather than Id, so type names in the tree must be unique, because
        /// Dictionary.Add throws on a repeated key.
        /// </summary>
        public IDictionary<string, IReadOnlyCollection<IAttributeModel>> AttributesByType { get; } = new Dictionary<string, IReadOnlyCollection<IAttributeModel>>();

        public ObservableCollection<TypeInfo> Types { get; } = new ObservableCollection<TypeInfo>();
        public ExcelColumnSettingsObservableCollection Columns { get; } = new ExcelColumnSettingsObservableCollection();

        private TypeInfo _selectedType;
        public TypeInfo SelectedType
        {
            get => _selectedType;
            set
            {
                _selectedType = value;
                RaisePropertyChanged(nameof(SelectedType));
            }
        }

        private bool _reservedParentIdAttribute;
        public bool ReservedParentIdAttribute
        {
            get => _reservedParentIdAttribute;
            set
            {
                _reservedParentIdAttribute = value;
                RaisePropertyChanged(nameof(ReservedParentIdAttribute));
            }
        }

        private bool _isSourceFile;
        public bool IsSourceFile
        {
            get => _isSourceFile;
            set
            {
                _isSourceFile = value;
                RaisePropertyChanged(nameof(IsSourceFile));
            }
        }

        private bool _isFilesFromLinksTab;
        public bool IsFilesFromLinksTab
        {
            get => _isFilesFromLinksTab;
            set
            {
                _isFilesFromLinksTab = value;
                RaisePropertyChanged(nameof(IsFilesFromLinksTab));
            }
        }

        private bool _isFilesFromFilesTab;
        public bool IsFilesFromFilesTab
        {
            get => _isFilesFromFilesTab;
            set
            {
                _isFilesFromFilesTab = value;
                RaisePropertyChanged(nameof(IsFilesFromFilesTab));
            }
        }

        private bool _isFilesTabAllFormats;
        public bool IsFilesTabAllFormats
        {
            get => _isFilesTabAllFormats;
            set
            {
                _isFilesTabAllFormats = value;
                RaisePropertyChanged(nameof(IsFilesTabAllFormats));
            }
        }

        private bool _isFilesTabPdfOnly;
        public bool IsFilesTabPdfOnly
        {
            get => _isFilesTabPdfOnly;
            set
            {
                _isFilesTabPdfOnly = value;
                RaisePropertyChanged(nameof(IsFilesTabPdfOnly));
            }
        }

        private string _xlsxFilePath;
        public string XlsxFilePath
        {
            get => _xlsxFilePath;
            set
            {
                _xlsxFilePath = value;
                RaisePropertyChanged(nameof(XlsxFilePath));
            }
        }

        public FilterModel(FilterService filterService, IType selectedObjectType)
        {
            // A descendant type whose name equals this gets true as the fourth TypeInfo argument.
            _documentTypeName = ModuleConfChecker.Conf.DocumentTypeName;

            // Lookup by Id, so that the child Ids listed in Children can be resolved to types.
            var allTypes = filterService.ObjectsRepository.GetTypes().ToDictionary(ts => ts.Id);
            // Seeded with the root, so a repeated child or a cycle back to the root is not walked
            // twice.
            var checkDuplicates = new HashSet<int> { selectedObjectType.Id };

            var selectedTypeInfo = new TypeInfo(filterService.ObjectsRepository, selectedObjectType, false, true);
            Types.Add(selectedTypeInfo);
            AttributesByType.Add(selectedObjectType.Name, selectedTypeInfo.AttributeModels);

            foreach (var childId in selectedObjectType.Children)
            {
                GetLowerTypes(filterService, allTypes, checkDuplicates, childId);
            }

            // The root was added first, so this selects the type the filter was opened for.
            SelectedType = Types.FirstOrDefault();
            // Files come from the files tab in all formats until a template says otherwise.
            IsFilesFromFilesTab = true;
            IsFilesTabAllFormats = true;
        }

        private void GetLowerTypes(FilterService filterService, IReadOnlyDictionary<int, IType> allTypes, ISet<int> checkDuplicates, int typeId)
        {
            // Stops on Ids unknown to the repository and on types already visited; Add both tests
            // and marks, so an Id stays marked even when its type is then ignored.
            if (!allTypes.TryGetValue(typeId, out var type) || !checkDuplicates.Add(typeId))
            {
                return;
            }

            // An ignored type is skipped together with its whole subtree, since its children are
            // never walked.
            if (TypeInfo.IgnoreTypes.Contains(type.Name))
            {
                return;
            }

            var typeInfo = new TypeInfo(filterService.ObjectsRepository, type, true, _documentTypeName.Equals(type.Name));
            Types.Add(typeInfo);
            AttributesByType.Add(type.Name, typeInfo.AttributeModels);

            foreach (var childId in type.Children)
            {
                GetLowerTypes(filterService, allTypes, checkDuplicates, childId);
            }
        }

        public void LoadFromTemplate(TemplateModel templateModel)
        {
            var templateConfiguration = templateModel.Configuration;

            // Every known type has its attributes set, not only the types the template mentions.
            foreach (var typeAttr in AttributesByType)
            {
                if (!templateConfiguration.Filters.TryGetValue(typeAttr.Key, out var templateAttrValues))
                {
                    // A type missing from the template gets an empty map, so each of its
                    // attributes receives null below.
                    templateAttrValues = new Dictionary<string, string>();
                }

                foreach (var attributeModel in typeAttr.Value)
                {
                    // On a miss the out value is null, and SetJsonValue receives null for that
                    // attribute.
                    templateAttrValues.TryGetValue(attributeModel.Attribute.Name, out var templateAttrValue);
                    attributeModel.SetJsonValue(templateAttrValue);
                }
            }

            ReservedParentIdAttribute = templateConfiguration.ReservedParentIdAttribute;
            IsSourceFile = templateConfiguration.IsSourceFile;
            IsFilesFromFilesTab = templateConfiguration.IsFilesFromFilesTab;
            IsFilesFromLinksTab = templateConfiguration.IsFilesFromLinksTab;
            IsFilesTabAllFormats = templateConfiguration.IsFilesTabAllFormats;
            // Derived from the all-formats flag, so after loading exactly one of the two format
            // options is set.
            IsFilesTabPdfOnly = !templateConfiguration.IsFilesTabAllFormats;

            Columns.Clear();
            // Maps type name to type for the types found by the constructor walk; columns that
            // name any other type are skipped.
            var allowTypes = Types.ToDictionary(ks => ks.Type.Name, vs => vs.Type);
            var allowAttributes = new Dictionary<string, IReadOnlyDictionary<string, IAttribute>>();
            foreach (TemplateColumnConfiguration column in templateConfiguration.Columns)
            {
                //Проверка на поддержку типа
                if (!allowTypes.TryGetValue(column.Type, out var type))
                {
                    continue;
                }

                // Caches each type's non-service attributes by name, built once per type however
                // many columns use it.
                if (!allowAttributes.TryGetValue(type.Name, out var typeAttributes))
                {
                    typeAttributes = type.Attributes.Where(wa => !wa.IsService).ToDictionary(ks => ks.Name);
                    allowAttributes.Add(type.Name, typeAttributes);
                }

                //Проверка на поддержку атрибута у типа
                if (!typeAttributes.TryGetValue(column.Attribute, out var attribute))
                {
                    continue;
                }

                // Columns is passed as the owner, so the column can remove itself. The initializer
                // runs after the constructor and replaces the default caption with the saved
                // display name. Columns keep the order they have in the template.
                Columns.Add(new ExcelColumnSettingsModel(Columns, type, attribute)
                {
                    AttributeDisplay = column.DisplayName,
                    SortNumber = column.SortNumber,
                    SelectedSortDirection = column.SortDirections
                });
            }
        }
    }
}
