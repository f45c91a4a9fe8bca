/*
 * Starts workflows automatically when objects are created or have their attributes edited,
 * according to workflow trigger objects. For each change, StartWorkflows searches for alive
 * triggers whose type attribute names the changed object's type. It keeps those whose event flags
 * and optional attribute configuration match, parses each matching trigger's template, and asks
 * WorkflowTriggerService to create the workflow for the object. OnChanged runs this only while a
 * license is captured, and it logs any failure instead of letting it escape.
 */
using Ascon.Pilot.SDK;
using Valvofen.Client.Base;
using Valvofen.Client.Base.Constants;
using Valvofen.Client.Base.Loaders;
using Valvofen.Client.Workflow.Enums;
using Valvofen.Client.Workflow.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Valvofen.Client.Workflow
{
    /// <summary>
    /// Запуск процессов по триггерам маршрутов при создании и изменении объектов
    /// </summary>
    [Export(typeof(IObjectChangeHandler))]
    public class WorkflowTriggerHandler : IObjectChangeHandler
    {
        /// <summary>
        /// The name of the template attribute that holds the serialized task template read by
        /// ITaskTemplateParser.
        /// </summary>
        private const string TASK_TEMPLATE_VALUE = "Task_template_value_3C190DF3-3644-47F4-AF64-45C140207054";
        private readonly IObjectsRepository _repository;
        private readonly ISearchService _searchService;
        private readonly ITaskTemplateParser _taskTemplateParser;
        private readonly WorkflowTriggerService _workflowTriggerService;
        private readonly LicenseChecker _licenseChecker;

        [ImportingConstructor]
        public WorkflowTriggerHandler(
            IObjectsRepository repository,
            IObjectModifier modifier,
            ISearchService searchService,
            IPilotDialogService pilotDialogService,
            ITaskTemplateParser taskTemplateParser,
            ILicenseManager licenseManager,
            IEventAggregator eventAggregator)
        {
            _repository = repository;
            _searchService = searchService;
            _taskTemplateParser = taskTemplateParser;
            _workflowTriggerService = new WorkflowTriggerService(repository, modifier, pilotDialogService, searchService);
            _licenseChecker = new LicenseChecker(licenseManager, eventAggregator);
        }

        /// <summary>
        /// The handler is async void, so an exception escaping it could not be observed by the
        /// caller; the try/catch turns every failure into a log entry.
        /// </summary>
        public async void OnChanged(IEnumerable<DataObjectChange> changes)
        {
            if (!_licenseChecker.IsLicenseCaptured) return;
            try
            {
                await StartWorkflows(changes);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Запустить процессы триггеров, событию и конфигурации которых отвечает изменённый объект
        /// </summary>
        public async Task StartWorkflows(IEnumerable<DataObjectChange> changes)
        {
            // If the trigger type is missing from the configuration, no trigger can exist, so the
            // whole batch is skipped.
            var triggerType = _repository.GetType(TypeNames.VALVOFEN_WORKFLOW_TRIGGER);
            if (triggerType == null) return;
            // The changes are materialized once, so the caller's sequence is enumerated only a
            // single time across the awaits below.
            foreach (var change in changes.ToList())
            {
                var dataObject = change.New;
                // A change without an old version is a creation; any other change counts as a
                // change event.
                var triggerEvent = change.Old == null ? WorkflowTriggerEvents.Create : WorkflowTriggerEvents.Change;
                if (change.Old != null && !IsAttributesChanged(change.Old, dataObject)) continue; // связь или дочерний объект, а не правка
                var builder = _searchService.GetEmptyQueryBuilder()
                    .Must(ObjectFields.TypeId.Be(triggerType.Id))
                    .Must(AttributeFields.String(AttributeNames.TYPE).Be(dataObject.Type.Name));
                // A separate search and load runs for each change, so triggers are always read
                // fresh for the changed object's type.
                var ids = await new SearchResultLoader(_searchService).Search(builder);
                var loader = new DataObjectLoader(_repository);
                var triggers = await loader.Load(ids, t => t.ObjectStateInfo.State == ObjectState.Alive);
                foreach (var trigger in triggers.Where(t => IsMatch(t, dataObject, triggerEvent)))
                {
                    // These casts expect TEMPLATE to hold a Guid and the template to carry the
                    // task attribute; otherwise the exception stops the rest of the batch and is
                    // logged by OnChanged.
                    var templateId = (Guid)trigger.Attributes[AttributeNames.TEMPLATE];
                    var template = (await loader.Load(templateId)).First();
                    var item = _taskTemplateParser.Parse((string)template.Attributes[TASK_TEMPLATE_VALUE]);
                    _workflowTriggerService.CreateWorkflowFromTemplate(dataObject, templateId, item);
                }
            }
        }

        private static bool IsMatch(IDataObject trigger, IDataObject dataObject, WorkflowTriggerEvents triggerEvent)
        {
            // Events is read as a long of flags, and a trigger matches only if its flags include
            // the current event; a trigger without events never matches.
            if (!trigger.Attributes.TryGetValue(AttributeNames.EVENTS, out var events) || !((WorkflowTriggerEvents)(long)events).HasFlag(triggerEvent))
                return false;
            // A trigger without a configuration attribute matches every object of its type for its
            // events.
            if (!trigger.Attributes.TryGetValue(AttributeNames.CONFIGURATION, out var configuration))
                return true;
            var confAttributes = JsonSerializer.Deserialize<Dictionary<string, string>>((string)configuration);
            // Every configured pair must exist on the object and be equal, so an empty
            // configuration dictionary matches any object.
            return confAttributes.All(c => dataObject.Attributes.TryGetValue(c.Key, out var value) && IsEqual(value, c.Value));
        }

        /// <summary>
        /// Изменены ли значения атрибутов (массивы сравниваются поэлементно)
        /// </summary>
        private static bool IsAttributesChanged(IDataObject old, IDataObject dataObject)
        {
            // A different attribute count already counts as a change. Arrays are compared element
            // by element, so a new array with the same items is not treated as an edit.
            return old.Attributes.Count != dataObject.Attributes.Count || old.Attributes.Any(a => !dataObject.Attributes.TryGetValue(a.Key, out var value)
                || (a.Value is Array array && value is Array newArray ? !array.Cast<object>().SequenceEqual(newArray.Cast<object>()) : !Equals(a.Value, value)));
        }

        /// <summary>
        /// Значение атрибута в том виде, в каком его сохраняет редактор триггера: дата - Ticks, справочник - Guid элемента, иначе строка
        /// </summary>
        private static bool IsEqual(object value, string confValue)
        {
            switch (value)
            {
                case DateTime dateTime:
                    return dateTime.Ticks.ToString().Equals(confValue);
                case string[] elementBook:
                    // Reference-book values arrive as string arrays, and the condition holds if
                    // any element equals the configured value.
                    return elementBook.Contains(confValue);
                default:
                    // Other values are compared by their ToString form, so a null attribute value
                    // never matches.
                    return confValue.Equals(value?.ToString());
            }
        }
    }
}
