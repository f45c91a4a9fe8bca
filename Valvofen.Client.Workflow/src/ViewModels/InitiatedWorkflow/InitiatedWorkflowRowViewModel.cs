/*
 * Row wrapper that shows one initiated workflow and its task in the matrix grid, and lets the user
 * edit it. Each model PropertyChanged is re-raised under the same name, so bound cells refresh
 * wherever a row property shares its name with the model property. Edits go to the model between
 * BeginEdit and EndEdit. ApplyFilters decides whether the row passes the current filter cache.
 */
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.Utils;
using Valvofen.Client.Workflow.Models;
using Valvofen.Client.Workflow.Models.InitiatedWorkflow;
using Valvofen.Client.Workflow.Services;
using Prism.Mvvm;
using System;
using System.Linq;

namespace Valvofen.Client.Workflow.ViewModels.InitiatedWorkflow
{
    public class InitiatedWorkflowRowViewModel : BindableBase
    {
        private readonly DistributionMatrixService _service;
        private readonly InitiatedWorkflowModel _model;

        public InitiatedWorkflowRowViewModel(DistributionMatrixService service, InitiatedWorkflowModel model)
        {
            _service = service;
            _model = model;

            _model.PropertyChanged += (sender, args) =>
            {
                RaisePropertyChanged(args.PropertyName);
            };
        }

        public LinkViewModel Source
        {
            // Each get builds a new LinkViewModel. If the source is null, the link has no text and
            // its command is disabled.
            get { return new LinkViewModel(_service, _model.Source); }
        }

        public LinkViewModel WorkflowTitle
        {
            // Link text is the model's title, and opening it shows the workflow object by its Id.
            get { return new LinkViewModel(_service, _model.WorkflowTitle, _model.Workflow.Id); }
        }

        public string WorkflowState
        {
            get { return _model.WorkflowState?.Title; }
        }

        /// <summary>
        /// Reads and writes the same model title that WorkflowTitle displays as a link.
        /// </summary>
        public string NewWorkflowTitle
        {
            get { return _model.WorkflowTitle; }
            set
            {
                _model.WorkflowTitle = value;
            }
        }

        public long? StepOrder
        {
            get { return _model.StepOrder; }
        }

        public string TaskTitle
        {
            get { return _model.TaskTitle; }
            set
            {
                _model.TaskTitle = value;
            }
        }

        public string TaskDescription
        {
            get { return _model.TaskDescription; }
            set
            {
                _model.TaskDescription = value;
            }
        }

        public string TaskState
        {
            get { return _model.TaskState?.Title; }
        }

        public Person TaskExecutor
        {
            get { return _model.TaskExecutor; }
        }

        public DateTime? TaskDeadlineDate
        {
            get { return _model.TaskDeadlineDate; }
        }

        public int? TaskRelativeDeadlineDays
        {
            // Shows only the day part of the relative deadline, or null when there is none.
            get { return _model.TaskRelativeDeadlineDays?.Split.Days; }
        }

        public DateTime? TaskDateOfAssignment
        {
            get { return _model.TaskDateOfAssignment; }
        }

        public DateTime? TaskDateOfCompletion
        {
            get { return _model.TaskDateOfCompletion; }
        }

        /// <summary>
        /// Each of the three checks applies only when both the row value and the filter selection
        /// are non-null, and compares them by Id. A row with no state or executor therefore passes
        /// that filter.
        /// </summary>
        public bool ApplyFilters(IwFiltersCache iwFiltersCache)
        {
            if (_model.WorkflowState != null && iwFiltersCache.SelectedWorkflowState != null)
            {
                if (!_model.WorkflowState.Id.Equals(iwFiltersCache.SelectedWorkflowState.Id))
                    return false;
            }

            if (_model.TaskState != null && iwFiltersCache.SelectedTaskState != null)
            {
                if (!_model.TaskState.Id.Equals(iwFiltersCache.SelectedTaskState.Id))
                    return false;
            }

            if (_model.TaskExecutor != null && iwFiltersCache.SelectedTaskExecutor != null)
            {
                if (!_model.TaskExecutor.Id.Equals(iwFiltersCache.SelectedTaskExecutor.Id))
                    return false;
            }

            return true;
        }

        public void BeginEdit()
        {
            _model.BeginEdit();
        }

        /// <summary>
        /// Opens a single-select organisation unit dialog and hands the chosen units to the model
        /// as a list.
        /// </summary>
        public void ChangeTaskExecutor()
        {
            var organisationUnits = _service.PilotDialogService.ShowOrganisationUnitSelectorDialog(
                _service.PilotDialogService.NewOptions().WithAllowMultiSelect(false));

            _model.ChangeTaskExecutor(organisationUnits.ToList());
        }

        public void EndEdit(bool save)
        {
            _model.EndEdit(save);
        }
    }
}
