/*
 * Presents one workflow settings object as a row of the distribution matrix. The constructor reads
 * the name and type attributes and registers the type with the filter cache, then starts InitAsync
 * without waiting for it. InitAsync makes all rows share one load of the template list, loads this
 * row's own template by the Guid in its attributes, and turns the JSON configuration into readable
 * "title = value" lines. The template picked in the UI stays apart from the stored one until
 * SaveChanges finds a different Id and hands the row to the service. Reload reads the object again
 * and repeats the same steps.
 */
using System;
using System.Collections.Generic;
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.Loaders;
using Valvofen.Client.Workflow.Services;
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Valvofen.Client.Base;

namespace Valvofen.Client.Workflow.Models.DistributionMatrix
{
    /// <summary>
    /// Данные строки матрицы рассылки
    /// </summary>
    public class WorkflowSettingsRowModel : BindableBase
    {
        /// <summary>
        /// Shared by all rows: true once a load of the template list has been started. It is
        /// cleared after a failed load or by ResetLoadTemplatesLock so that the next row starts a
        /// new load.
        /// </summary>
        private static volatile bool _loadedTemplates;
        /// <summary>
        /// The one load task every row awaits, so the templates are fetched once and not once per
        /// row.
        /// </summary>
        private static Task<IReadOnlyList<IDataObject>> _allTemplates;
        
        private readonly DistributionMatrixService _service;
        private readonly IDmFiltersCacheActions _filtersCacheActions;

        /// <summary>
        /// Шаблоны вариантов обзорных листов
        /// </summary>
        public static ObservableCollection<IDataObject> WorkflowSettingsTemplates { get; private set; }

        private IDataObject _workflowSettings;
        private string _workflowSettingsName;
        private IType _workflowSettingsType;
        private IDataObject _workflowSettingsTemplate;
        /// <summary>
        /// Null means no choice has been made yet; the getter then fills it in from the shared
        /// list.
        /// </summary>
        private IDataObject _selectedWorkflowSettingsTemplate;

        /// <summary>
        /// Вариант обзорного листа
        /// </summary>
        public IDataObject WorkflowSettings
        {
            get => _workflowSettings;
            private set
            {
                _workflowSettings = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Наименование варианта обзорного листа
        /// </summary>
        public string WorkflowSettingsName
        {
            get => _workflowSettingsName;
            private set
            {
                _workflowSettingsName = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Тип обзорного листа
        /// </summary>
        public IType WorkflowSettingsType
        {
            get => _workflowSettingsType;
            private set
            {
                _workflowSettingsType = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Статусный тип обзорного листа
        /// </summary>
        public IDataObject WorkflowSettingsTemplate
        {
            get => _workflowSettingsTemplate;
            private set
            {
                _workflowSettingsTemplate = value;
                RaisePropertyChanged();
            }
        }
        
        /// <summary>
        /// Выбранный Статусный тип обзорного листа
        /// </summary>
        public IDataObject SelectedWorkflowSettingsTemplate
        {
            // Until both the row's template and the shared list are known, the stored value is
            // returned unchanged, which may be null.
            get
            {
                // пока шаблоны загружаются, выбирать не из чего
                if (_workflowSettingsTemplate == null || WorkflowSettingsTemplates == null)
                    return _selectedWorkflowSettingsTemplate;

                if (_selectedWorkflowSettingsTemplate == null)
                {
                    // Prefers the list entry whose Id equals the row's template, e.g. template Id
                    // X picks the entry with Id X.
                    _selectedWorkflowSettingsTemplate = WorkflowSettingsTemplates
                        .FirstOrDefault(f => f.Id.Equals(_workflowSettingsTemplate.Id));
                }

                // If no entry matches, the first template in the list is chosen and kept; with an
                // empty list the result is null.
                return (_selectedWorkflowSettingsTemplate
                        ?? (_selectedWorkflowSettingsTemplate = WorkflowSettingsTemplates.FirstOrDefault()));
            }
            set
            {
                // Only stores the choice; SaveChanges is what compares it with
                // WorkflowSettingsTemplate.
                _selectedWorkflowSettingsTemplate = value;
                RaisePropertyChanged();
            }
        }
        
        /// <summary>
        /// Конфигурация (свойства файла варианта обзорного листа)
        /// </summary>
        public ObservableCollection<string> WorkflowSettingsAttrConf { get; } = new ObservableCollection<string>();

        
        /// <summary>
        /// Конструктор класса <see cref="WorkflowSettingsRowModel"/>
        /// </summary>
        /// <param name="service"><see cref="DistributionMatrixService"/></param>
        /// <param name="filtersCacheActions">Действия кэша фильтров</param>
        /// <param name="workflowSettings">Вариант обзорного листа</param>
        public WorkflowSettingsRowModel(
            DistributionMatrixService service, 
            IDmFiltersCacheActions filtersCacheActions,
            IDataObject workflowSettings)
        {
            _service = service;
            _filtersCacheActions = filtersCacheActions;
            WorkflowSettings = workflowSettings;

            // Unlike configuration, name and type are read here without checking that they are
            // present.
            WorkflowSettingsName = (string) WorkflowSettings.Attributes["name"];
            
            var type = (string) WorkflowSettings.Attributes["type"];
            // The type attribute holds a type name, which the repository resolves to the type
            // object.
            WorkflowSettingsType = _service.ObjectsRepository.GetType(type);
            _filtersCacheActions.AddType(WorkflowSettingsType);
            // Not awaited, so the constructor returns before the templates are known; the template
            // properties raise notifications once InitAsync reaches them.
            InitAsync();
        }
    
        private async void InitAsync()
        {
            // Загрузить все шаблоны обзорных листов: загрузку начинает первая строка, остальные строки ждут её же
            if (!_loadedTemplates)
            {
                // The flag is set before the first await so that rows built in the meantime await
                // the same task. Clearing the collection lets the ??= below rebuild it from the
                // new result.
                _loadedTemplates = true;
                WorkflowSettingsTemplates = null;
                _allTemplates = _service.GetAllTemplates();
            }
            try
            {
                var allTemplates = await _allTemplates;
                // Only the first row to finish builds the collection; later rows keep the same
                // instance.
                WorkflowSettingsTemplates ??= new ObservableCollection<IDataObject>(allTemplates);
            }
            catch (Exception e)
            {
                // загрузка не удалась: следующая строка загрузит шаблоны снова
                _loadedTemplates = false;
                // Execution goes on after a failure, so the row's own template and configuration
                // still load; with no shared list the selected-template getter returns its stored
                // value.
                Logger.Error(e);
            }
                
            var loader = new DataObjectLoader(_service.ObjectsRepository);
            var workflowSettingsTemplate = (Guid) WorkflowSettings.Attributes["template"];
            // The loader returns a list; if nothing is found the template is null, and AddTemplate
            // ignores null.
            var workflowSettingsTemplates = await loader.Load(workflowSettingsTemplate);
            WorkflowSettingsTemplate = workflowSettingsTemplates.FirstOrDefault();
            _filtersCacheActions.AddTemplate(WorkflowSettingsTemplate);
            // Drops the cached choice so that the getter matches it again against the template
            // just loaded.
            _selectedWorkflowSettingsTemplate = null;
            RaisePropertyChanged(nameof(WorkflowSettingsTemplates));
            RaisePropertyChanged(nameof(SelectedWorkflowSettingsTemplate));

            // Cleared first so that Reload does not add the lines a second time.
            WorkflowSettingsAttrConf.Clear();
            if (WorkflowSettings.Attributes.TryGetValue("configuration",
                out var value))
            {
                // The configuration is a JSON object that maps attribute names to string values.
                var confAttributes =
                    JsonSerializer.Deserialize<Dictionary<string, string>>((string) value,
                        new JsonSerializerOptions {IgnoreNullValues = true});
                // Type attribute names act as keys here, so they must be unique; ToDictionary
                // throws on a repeated key.
                var attributeByName = WorkflowSettingsType.Attributes.ToDictionary(ks => ks.Name);

                foreach (var confAttribute in confAttributes)
                {
                    // Configuration keys that are not attributes of the type are skipped.
                    if (attributeByName.TryGetValue(confAttribute.Key,
                        out var attr))
                    {
                        var confValue = confAttribute.Value;
                        switch (attr.Type)
                        {
                            case AttributeType.DateTime:
                                // Date values are stored as a tick count, turned into a DateTime
                                // and shown as a long date in the current culture.
                                confValue = new DateTime(Convert.ToInt64(confValue))
                                    .ToLongDateString();
                                break;

                            case AttributeType.ElementBook:
                                // Organisation-unit values are Guid strings. The referenced object
                                // is loaded and its display name is shown; if it cannot be loaded
                                // the value is null and no line is added.
                                var guid = Guid.Parse(confValue);
                                var organisationUnit = (await loader.Load(guid)).FirstOrDefault();
                                confValue = organisationUnit?.DisplayName;
                                break;
                        }

                        // Other attribute types are shown as stored, as "Title = value".
                        if (confValue != null)
                            WorkflowSettingsAttrConf.Add(attr.Title + " = " + confValue);
                    }
                }
            }
        }

        /// <summary>
        /// Сохранить изменения
        /// </summary>
        public void SaveChanges()
        {
            // Nothing is saved until both the stored template and a chosen one are known.
            if (_workflowSettingsTemplate == null || _selectedWorkflowSettingsTemplate == null)
                return;

            // Only a different template Id triggers a change. After the service call the row takes
            // the chosen template as its stored one and registers it with the filter cache.
            if (!_workflowSettingsTemplate.Id.Equals(_selectedWorkflowSettingsTemplate.Id))
            {
                _service.ChangeWorkflowSettings(this);
                WorkflowSettingsTemplate = SelectedWorkflowSettingsTemplate;
                _filtersCacheActions.AddTemplate(WorkflowSettingsTemplate);
            }
        }

        /// <summary>
        /// Сбросить процесс единичной загрузки шаблонов
        /// </summary>
        public static void ResetLoadTemplatesLock()
        {
            // The next row created or reloaded will start a fresh load of the template list.
            _loadedTemplates = false;
        }

        /// <summary>
        /// Перезагрузить шаблон
        /// </summary>
        public async void Reload()
        {
            // The object is loaded again by Id; if nothing comes back, the row keeps its current
            // data.
            var workflowSettings = await new DataObjectLoader(_service.ObjectsRepository).Load(WorkflowSettings.Id);
            if (workflowSettings.Count <= 0) 
                return;
            
            WorkflowSettings = workflowSettings.First();
            
            WorkflowSettingsName = (string) this.WorkflowSettings.Attributes["name"];
            
            var type = (string) this.WorkflowSettings.Attributes["type"];
            WorkflowSettingsType = _service.ObjectsRepository.GetType(type);
            _filtersCacheActions.AddType(WorkflowSettingsType);
            // InitAsync reuses the existing shared template task unless ResetLoadTemplatesLock was
            // called before.
            InitAsync();
        }
    }
}
