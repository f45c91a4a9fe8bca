/*
 * Presents one task of an initiated workflow together with its workflow, step and source object.
 * The constructor reads task and workflow attributes, resolves states through the user state
 * manager and the executor through the repository, and registers each with the filter cache. The
 * titles and description go through an edit buffer: after BeginEdit the properties read and write
 * the buffer; EndEdit(true) sends changed values to the service and copies them into the committed
 * fields; EndEdit(false) resets the buffer from those fields. ChangeTaskExecutor does not use the
 * buffer and writes to the service at once.
 */
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.Utils;
using Valvofen.Client.Workflow.Services;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvofen.Client.Workflow.Models.InitiatedWorkflow
{
    /// <summary>
    /// Данные об экземпляре обзорного листа
    /// </summary>
    public class InitiatedWorkflowModel : BindableBase
    {
        private readonly DistributionMatrixService _service;
        /// <summary>
        /// Edit buffer holding the titles and description between BeginEdit and EndEdit; it is
        /// created at the end of the constructor from the committed values.
        /// </summary>
        private readonly InitiatedWorkflowChangesModel _changes;
        private readonly IDataObject _task;

        private string _taskDescription;
        private string _workflowTitle;
        private string _taskTitle;
        private Person _taskExecutor;

        /// <summary>
        /// Chooses whether the title and description properties use the buffer or the committed
        /// fields.
        /// </summary>
        private bool _isEdit;

        /// <summary>
        /// Объект, к которому был привязан обзорный лист
        /// </summary>
        public IDataObject Source { get; }

        /// <summary>
        /// Обзорный лист
        /// </summary>
        public IDataObject Workflow { get; }

        /// <summary>
        /// Состояние обзорного листа
        /// </summary>
        public IUserState WorkflowState { get; }

        /// <summary>
        /// Наименование обзорного листа
        /// </summary>
        public string WorkflowTitle
        {
            get => _isEdit ? _changes.WorkflowTitle : _workflowTitle;
            set
            {
                // Without a workflow object the title stays null, in edit mode as well, so EndEdit
                // never finds a workflow title change to send.
                if (Workflow == null) return;

                if (_isEdit)
                    _changes.WorkflowTitle = value;
                else
                    _workflowTitle = value;
                RaisePropertyChanged(nameof(WorkflowTitle));
            }
        }

        /// <summary>
        /// Порядок шага, в котором была сформирована версия обзорного листа
        /// </summary>
        public long? StepOrder { get; }

        /// <summary>
        /// Задача
        /// </summary>
        public string TaskTitle
        {
            get => _isEdit ? _changes.TaskTitle : _taskTitle;
            set
            {
                if (_isEdit)
                    _changes.TaskTitle = value;
                else
                    _taskTitle = value;
                RaisePropertyChanged(nameof(TaskTitle));
            }
        }

        /// <summary>
        /// Описание задания
        /// </summary>
        public string TaskDescription
        {
            get => _isEdit ? _changes.TaskDescription : _taskDescription;
            set
            {
                if (_isEdit)
                    _changes.TaskDescription = value;
                else
                    _taskDescription = value;
                RaisePropertyChanged(nameof(TaskDescription));
            }
        }

        /// <summary>
        /// Состояние задачи
        /// </summary>
        public IUserState TaskState { get; }
        
        /// <summary>
        /// Исполнитель
        /// </summary>
        public Person TaskExecutor
        {
            get => _taskExecutor;
            private set
            {
                _taskExecutor = value;
                RaisePropertyChanged(nameof(TaskExecutor));
            }
        }

        /// <summary>
        /// Срок исполнения
        /// </summary>
        public DateTime? TaskDeadlineDate { get; }

        /// <summary>
        /// Дни для расчета срока исполнения <see cref="TaskDeadlineDate"/>
        /// </summary>
        public DeadlineSplit TaskRelativeDeadlineDays { get; }

        /// <summary>
        /// Дата назначения
        /// </summary>
        public DateTime? TaskDateOfAssignment { get; }

        /// <summary>
        /// Дата завершения
        /// </summary>
        public DateTime? TaskDateOfCompletion { get; }

        /// <summary>
        /// Конструктор класса <see cref="InitiatedWorkflowModel"/>
        /// </summary>
        /// <param name="service"><see cref="DistributionMatrixService"/></param>
        /// <param name="filtersCacheActions">Действия кэша фильтров</param>
        /// <param name="source">Объект, к которому был привязан обзорный лист</param>
        /// <param name="workflow">Обзорный лист</param>
        /// <param name="step">Шаг обзорного листа</param>
        /// <param name="task">Задача</param>
        public InitiatedWorkflowModel(
            DistributionMatrixService service, 
            IIwFiltersCacheActions filtersCacheActions,
            IDataObject source,
            IDataObject workflow, 
            IDataObject step,
            IDataObject task)
        {
            _service = service;
            _task = task;

            Source = source;
            Workflow = workflow;

            // Состояние обзорного листа
            if (Workflow != null
                && Workflow.Attributes.TryGetValue("state", out var state)
                && _service.UserStateManager.TryGetValueById((Guid) state, out var workflowState))
            {
                // A state Guid the manager does not know leaves WorkflowState null and adds
                // nothing to the filter cache.
                WorkflowState = workflowState;
                filtersCacheActions.AddWorkflowState(workflowState);
            }

            // Наименование обзорного листа
            if (Workflow != null 
                && Workflow.Attributes.TryGetValue("title", out var title))
                WorkflowTitle = (string) title;

            // Порядок шага обзорного листа
            if (step != null
                && step.Attributes.TryGetValue("order", out var order))
                StepOrder = (long) order;

            // Наименование задачи
            if (_task.Attributes.TryGetValue("title", out title))
                TaskTitle = (string) title;

            // Описание задачи
            if (_task.Attributes.TryGetValue("description", out var description))
                TaskDescription = (string) description;

            // Состояние задачи
            if (_task.Attributes.TryGetValue("state", out state)
                && _service.UserStateManager.TryGetValueById((Guid)state, out var taskState))
            {
                // Same rule as for the workflow state: an unknown Guid leaves TaskState null.
                TaskState = taskState;
                filtersCacheActions.AddTaskState(taskState);
            }

            // Исполнитель задачи
            if (_task.Attributes.TryGetValue("executor", out var executor))
            {
                // The executor attribute holds organisation unit ids; only the first one decides
                // the displayed person, found through the person id of that unit.
                var unit = _service.ObjectsRepository.GetOrganisationUnit(((int[])executor)[0]);
                var person = _service.ObjectsRepository.GetPerson(unit.Person());
                // Wrapping the person in Person makes two tasks with the same executor equal by
                // Id, so the filter cache lists that executor once.
                TaskExecutor = new Person(person);
                filtersCacheActions.AddTaskExecutor(TaskExecutor);
            }

            // Срок исполнения задачи
            if (_task.Attributes.TryGetValue("deadlineDate", out var deadlineDate))
            {
                // DateTime.MaxValue marks a task with no deadline; TaskDeadlineDate then stays
                // null.
                var d = (DateTime) deadlineDate;
                if (!d.Equals(DateTime.MaxValue))
                    TaskDeadlineDate = d;
            }

            // Относительный срок исполнения задачи
            if (_task.Attributes.TryGetValue("relativeDeadlineDays", out var relativeDeadlineDays))
                TaskRelativeDeadlineDays = DeadlineSplit.Parse((string)relativeDeadlineDays);

            // Дата назначения задачи
            if (_task.Attributes.TryGetValue("dateOfAssignment", out var dateOfAssignment))
                TaskDateOfAssignment = (DateTime) dateOfAssignment;

            // Дата завершения задачи
            if (_task.Attributes.TryGetValue("dateOfCompletion", out var dateOfCompletion))
                TaskDateOfCompletion = (DateTime) dateOfCompletion;
            
            // Must run after all properties are set, because the buffer copies their current
            // values; created earlier it would hold nulls.
            _changes = new InitiatedWorkflowChangesModel(this);
        }

        /// <summary>
        /// Начать редактирование
        /// </summary>
        public void BeginEdit() => _isEdit = true;

        /// <summary>
        /// Изменить исполнителя
        /// </summary>
        /// <param name="organisationUnits">Подразделения/Сотрудники исполнителей</param>
        public void ChangeTaskExecutor(IReadOnlyList<IOrganisationUnit> organisationUnits)
        {
            // An empty list leaves the executor unchanged.
            if (organisationUnits.Count > 0)
            {
                // The displayed executor comes from the first unit, while the service receives the
                // ids of all units.
                var person = _service.ObjectsRepository.GetPerson(organisationUnits[0].Person());
                _service.ChangeTaskExecutor(_task, organisationUnits.Select(ou => ou.Id).ToArray());
                TaskExecutor = new Person(person);
            }
        }

        /// <summary>
        /// Закончить редактирование
        /// </summary>
        /// <param name="save">Сохранить данные</param>
        public void EndEdit(bool save)
        {
            // The flag is cleared first, so the getters below return committed values and the
            // setters at the end of the save branch write committed fields. Example: committed
            // task title "A" and buffer "B" leads to ChangeTask, and then TaskTitle becomes "B".
            _isEdit = false;
            if (save)
            {
                if (TaskTitle != _changes.TaskTitle || TaskDescription != _changes.TaskDescription)
                    _service.ChangeTask(_task, _changes);

                // The whole buffer is passed on; when Workflow is null both titles are null and no
                // call is made.
                if (WorkflowTitle != _changes.WorkflowTitle)
                    _service.ChangeWorkflow(Workflow, _changes);
                
                // After this the buffer and the committed values match, ready for the next
                // BeginEdit; each setter raises its own notification.
                WorkflowTitle = _changes.WorkflowTitle;
                TaskTitle = _changes.TaskTitle;
                TaskDescription = _changes.TaskDescription;
            }
            else
            {
                // Discarding copies the committed values back into the buffer so that the next
                // edit starts from them; the notifications refresh views that were showing buffer
                // values.
                _changes.WorkflowTitle = WorkflowTitle;
                _changes.TaskTitle = TaskTitle;
                _changes.TaskDescription = TaskDescription;
                RaisePropertyChanged(nameof(WorkflowTitle));
                RaisePropertyChanged(nameof(TaskTitle));
                RaisePropertyChanged(nameof(TaskDescription));
            }
        }
    }
}
