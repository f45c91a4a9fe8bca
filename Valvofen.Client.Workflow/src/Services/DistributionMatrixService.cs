/*
 * Supplies the data and edits behind the distribution matrix and related-workflows tabs. It lists
 * live triggers in a folder, saves a trigger's template, collects the tasks of workflows started
 * from a template or linked to an object, and edits task and workflow attributes. Reads go through
 * DataObjectLoader over the repository. Every edit method opens the object with the
 * IObjectModifier and calls Apply at once, so each change is saved on its own. It also creates and
 * exposes a UserStateManager and a WorkflowTriggerService for view models that need the same
 * repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.Constants;
using Valvofen.Client.Base.Loaders;
using Valvofen.Client.Base.Managers;
using Valvofen.Client.Workflow.Models.DistributionMatrix;
using Valvofen.Client.Workflow.Models.InitiatedWorkflow;

namespace Valvofen.Client.Workflow.Services
{
    /// <summary>
    /// Матрица распределений и запущенные (связанные) процессы
    /// </summary>
    public class DistributionMatrixService
    {
        /// <summary>
        /// Used only by the change methods below, each of which pairs an Edit with an immediate
        /// Apply.
        /// </summary>
        private readonly IObjectModifier _objectModifier;

        public IObjectsRepository ObjectsRepository { get; }
        public IPilotDialogService PilotDialogService { get; }
        public ITabServiceProvider TabServiceProvider { get; }
        public UserStateManager UserStateManager { get; }
        public WorkflowTriggerService WorkflowTriggerService { get; }

        public DistributionMatrixService(IObjectsRepository objectsRepository, IObjectModifier objectModifier, IPilotDialogService pilotDialogService, ISearchService searchService, ITabServiceProvider tabServiceProvider)
        {
            ObjectsRepository = objectsRepository;
            _objectModifier = objectModifier;
            PilotDialogService = pilotDialogService;
            TabServiceProvider = tabServiceProvider;
            UserStateManager = new UserStateManager(objectsRepository);
            WorkflowTriggerService = new WorkflowTriggerService(objectsRepository, objectModifier, pilotDialogService, searchService);
        }

        /// <summary>
        /// Все шаблоны маршрутов
        /// </summary>
        public Task<IReadOnlyList<IDataObject>> GetAllTemplates()
        {
            return WorkflowTriggerService.GetWorkflowTemplates();
        }

        /// <summary>
        /// Строки матрицы: триггеры маршрутов в папке
        /// </summary>
        public async Task<IReadOnlyList<WorkflowSettingsRowModel>> GetListOfWorkflowSettings(IDmFiltersCacheActions filtersCacheActions, IDataObject workflowSettingsFolder)
        {
            // Only direct children of the folder are loaded, and the filter keeps alive trigger
            // objects only, so deleted or foreign children never become rows.
            var triggers = await new DataObjectLoader(ObjectsRepository).Load(workflowSettingsFolder.Children,
                f => TypeNames.VALVOFEN_WORKFLOW_TRIGGER.Equals(f.Type.Name) && f.ObjectStateInfo.State == ObjectState.Alive);
            return triggers.Select(t => new WorkflowSettingsRowModel(this, filtersCacheActions, t)).ToList();
        }

        /// <summary>
        /// Сохранить выбранный шаблон маршрута у триггера
        /// </summary>
        public void ChangeWorkflowSettings(WorkflowSettingsRowModel row)
        {
            // SelectedWorkflowSettingsTemplate must be set, because its Id is read here; the
            // template is stored by Id in the TEMPLATE attribute.
            _objectModifier.Edit(row.WorkflowSettings).SetAttribute(AttributeNames.TEMPLATE, row.SelectedWorkflowSettingsTemplate.Id);
            _objectModifier.Apply();
        }

        /// <summary>
        /// Задачи процессов, запущенных по шаблону
        /// </summary>
        public async Task<IReadOnlyList<InitiatedWorkflowModel>> GetInitiatedWorkflows(IIwFiltersCacheActions filtersCacheActions, IDataObject template)
        {
            var loader = new DataObjectLoader(ObjectsRepository);
            // Started workflows are found through the template's relations that carry the
            // template-to-workflow link name, not through a search.
            var workflowIds = template.Relations.Where(r => WorkflowTriggerService.LINK_TEMPLATE_WORKFLOW_TO_WORKFLOW.Equals(r.Name)).Select(r => r.TargetId);
            var result = new List<InitiatedWorkflowModel>();
            // Walks from each workflow to its steps and from each step to its tasks, loading each
            // level separately, and produces one row per task.
            foreach (var workflow in await loader.Load(workflowIds))
            {
                foreach (var step in await loader.Load(workflow.Children))
                {
                    foreach (var task in await loader.Load(step.Children))
                    {
                        // The task's first child-type relation gives the object the workflow was
                        // started for; when there is none, the row's source is null.
                        var sourceId = task.Relations.FirstOrDefault(r => r.Type == ObjectRelationType.Child)?.TargetId;
                        var source = sourceId == null ? null : (await loader.Load(sourceId.Value)).FirstOrDefault();
                        result.Add(new InitiatedWorkflowModel(this, filtersCacheActions, source, workflow, step, task));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Задачи процессов, связанные с объектом
        /// </summary>
        public async Task<IReadOnlyList<InitiatedWorkflowModel>> GetRelatedWorkflow(IIwFiltersCacheActions filtersCacheActions, IDataObject dataObject)
        {
            var loader = new DataObjectLoader(ObjectsRepository);
            var taskIds = dataObject.Relations.Where(r => r.Type == ObjectRelationType.Child).Select(r => r.TargetId);
            var result = new List<InitiatedWorkflowModel>();
            // Targets with an empty ParentId are dropped at load time, since a task always has a
            // step above it.
            foreach (var task in await loader.Load(taskIds, t => t.ParentId != Guid.Empty))
            {
                // задача - объект под этапом под процессом; вложения процесса и этапа связаны так же, но задачами не являются
                var step = (await loader.Load(task.ParentId)).First();
                // For example, an attachment at step level loads its workflow as "step"; that
                // object's ParentId is empty, so it is skipped here.
                if (step.ParentId == Guid.Empty) continue;
                var workflow = (await loader.Load(step.ParentId)).First();
                // An object is treated as a task only if its grandparent is top-level, so objects
                // nested deeper are skipped.
                if (workflow.ParentId != Guid.Empty) continue;
                result.Add(new InitiatedWorkflowModel(this, filtersCacheActions, dataObject, workflow, step, task));
            }
            return result;
        }

        /// <summary>
        /// Изменить исполнителя задачи
        /// </summary>
        public void ChangeTaskExecutor(IDataObject task, int[] organisationUnitIds)
        {
            // The organisation unit ids are written to the executor attribute exactly as given, in
            // a single edit.
            _objectModifier.Edit(task).SetAttribute(AttributeNames.EXECUTOR, organisationUnitIds);
            _objectModifier.Apply();
        }

        /// <summary>
        /// Изменить заголовок и описание задачи
        /// </summary>
        public void ChangeTask(IDataObject task, InitiatedWorkflowChangesModel changes)
        {
            // Title and description are set in one edit and saved together by a single Apply.
            _objectModifier.Edit(task)
                .SetAttribute(AttributeNames.TITLE, changes.TaskTitle)
                .SetAttribute(AttributeNames.DESCRIPTION, changes.TaskDescription);
            _objectModifier.Apply();
        }

        /// <summary>
        /// Изменить заголовок процесса
        /// </summary>
        public void ChangeWorkflow(IDataObject workflow, InitiatedWorkflowChangesModel changes)
        {
            // Only the workflow title is taken from the changes model; its task fields are ignored
            // here.
            _objectModifier.Edit(workflow).SetAttribute(AttributeNames.TITLE, changes.WorkflowTitle);
            _objectModifier.Apply();
        }
    }
}
