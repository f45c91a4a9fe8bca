/*
 * Holds the filter choices for initiated workflows: the workflow states, task states and executors
 * that InitiatedWorkflowModel instances register, and the values selected for each. The selection
 * lives in a committed copy and, between BeginEdit and EndEdit, in a working copy; every getter
 * and setter chooses between them by the edit flag. EndEdit(true) makes the working copy the
 * committed one, EndEdit(false) drops it, and both notify all three selected properties so bound
 * views refresh.
 */
using System.Collections.ObjectModel;
using Ascon.Pilot.SDK;
using Prism.Mvvm;

namespace Valvofen.Client.Workflow.Models.InitiatedWorkflow
{
    public class IwFiltersCache : BindableBase, IFiltersCache, IIwFiltersCacheActions
    {
        /// <summary>
        /// Choice lists only grow; each Add method skips a value already present.
        /// </summary>
        public ObservableCollection<IUserState> WorkflowStates { get; } =
            new ObservableCollection<IUserState>();

        public ObservableCollection<IUserState> TaskStates { get; } =
            new ObservableCollection<IUserState>();
        public ObservableCollection<Person> TaskExecutors { get; } =
            new ObservableCollection<Person>();

        /// <summary>
        /// Committed selection; replaced by the working copy when EndEdit applies.
        /// </summary>
        private IwSelectedFiltersCache _current = new IwSelectedFiltersCache();
        /// <summary>
        /// Working copy; exists only while editing and is null otherwise.
        /// </summary>
        private IwSelectedFiltersCache _edit;
        private bool _isEdit;

        /// <see cref="IwSelectedFiltersCache.SelectedWorkflowState"/>
        public IUserState SelectedWorkflowState
        {
            get => _isEdit ? _edit.SelectedWorkflowState : _current.SelectedWorkflowState;
            set
            {
                if (_isEdit)
                    _edit.SelectedWorkflowState = value;
                else
                    _current.SelectedWorkflowState = value;
                RaisePropertyChanged();
            }
        }

        /// <see cref="IwSelectedFiltersCache.SelectedTaskState"/>
        public IUserState SelectedTaskState
        {
            get => _isEdit ? _edit.SelectedTaskState : _current.SelectedTaskState;
            set
            {
                if (_isEdit)
                    _edit.SelectedTaskState = value;
                else
                    _current.SelectedTaskState = value;
                RaisePropertyChanged();
            }
        }

        /// <see cref="IwSelectedFiltersCache.SelectedTaskExecutor"/>
        public Person SelectedTaskExecutor
        {
            get => _isEdit ? _edit.SelectedTaskExecutor : _current.SelectedTaskExecutor;
            set
            {
                if (_isEdit)
                    _edit.SelectedTaskExecutor = value;
                else
                    _current.SelectedTaskExecutor = value;
                RaisePropertyChanged();
            }
        }
        
        /// <inheritdoc />
        public void BeginEdit()
        {
            // A repeated BeginEdit keeps the current working copy and the edits already in it.
            if (_isEdit) return;
            _isEdit = true;
            // Shallow clone: the copy refers to the same selected state and person objects.
            _edit = (IwSelectedFiltersCache)_current.Clone();
            AllPropertyChanged();
        }
        
        /// <inheritdoc />
        public void EndEdit(bool isApply)
        {
            if (!_isEdit) return;
            _isEdit = false;
            // Discarding just drops the copy; the committed selection was never touched.
            if (isApply)
                _current = _edit;
            _edit = null;
            AllPropertyChanged();
        }

        private void AllPropertyChanged()
        {
            RaisePropertyChanged(nameof(SelectedWorkflowState));
            RaisePropertyChanged(nameof(SelectedTaskState));
            RaisePropertyChanged(nameof(SelectedTaskExecutor));
        }

        /// <inheritdoc />
        public void Reset()
        {
            // Uses the setters, so during an edit only the working copy is cleared.
            SelectedWorkflowState = null;
            SelectedTaskState = null;
            SelectedTaskExecutor = null;
        }

        /// <inheritdoc />
        public void AddWorkflowState(IUserState workflowState)
        {
            // IndexOf uses the default equality of the state objects to skip duplicates.
            if (WorkflowStates.IndexOf(workflowState) == -1)
                WorkflowStates.Add(workflowState);
        }

        /// <inheritdoc />
        public void AddTaskState(IUserState taskState)
        {
            if (TaskStates.IndexOf(taskState) == -1)
                TaskStates.Add(taskState);
        }

        /// <inheritdoc />
        public void AddTaskExecutor(Person taskExecutor)
        {
            // Person equality is by Id, so two wrappers of the same person are listed once.
            if (TaskExecutors.IndexOf(taskExecutor) == -1)
                TaskExecutors.Add(taskExecutor);
        }
    }
}
