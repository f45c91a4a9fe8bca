/*
 * Drives the distribution matrix page: it loads the rows for a settings folder asynchronously,
 * exposes toolbar buttons for filters, an editor slide-in and initiated workflows, and keeps the
 * filter and editor panels from being open together. The IsShowFilters setter brackets edits of
 * the DmFiltersCache with BeginEdit and EndEdit. Applying filters installs a predicate on the
 * default collection view of ListOfWorkflowSettings. The editor slide-in is rebuilt only when the
 * selected row changes, and applying it saves the trigger, then reloads that row's model.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using Ascon.Pilot.SDK;
using Ascon.Pilot.Theme;
using Valvofen.Client.Base;
using Valvofen.Client.Base.Models.Toolbar;
using Valvofen.Client.Workflow.Enums;
using Valvofen.Client.Workflow.Models.DistributionMatrix;
using Valvofen.Client.Workflow.Properties;
using Valvofen.Client.Workflow.Services;
using Prism.Commands;
using Prism.Mvvm;

namespace Valvofen.Client.Workflow.ViewModels.DistributionMatrix
{
    public class DistributionMatrixViewModel : BindableBase
    {
        private readonly DistributionMatrixService _service;

        private DistributionMatrixRowViewModel _selectedWorkflowSettings;

        public DistributionMatrixRowViewModel SelectedWorkflowSettings
        {
            get => _selectedWorkflowSettings;
            // A new selection re-evaluates the editor and initiated-workflows commands, whose
            // CanExecute needs a selected row; the ?. tolerates calls made before the commands are
            // assigned.
            set
            {
                _selectedWorkflowSettings = value;
                RaisePropertyChanged(nameof(SelectedWorkflowSettings));
                ShowOrHideEditorCommand?.RaiseCanExecuteChanged();
                ShowInitiatedWorkflowsCommand?.RaiseCanExecuteChanged();
            }
        }
        
        private bool _isShowFilters;
        public bool IsShowFilters
        {
            get => _isShowFilters;
            // Opening starts an edit session on Filters and closing ends it with EndEdit(false),
            // so every close path, including after Apply, runs that call.
            private set
            {
                _isShowFilters = value;
                RaisePropertyChanged(nameof(IsShowFilters));
                if (_isShowFilters)
                    Filters.BeginEdit();
                else
                    Filters.EndEdit(false);
            }
        }
        
        private bool _isShowEditor;
        public bool IsShowEditor
        {
            get => _isShowEditor;
            private set
            {
                _isShowEditor = value;
                if (_isShowEditor)
                {
                    // A slide-in is created only on opening, and only when none exists or it edits
                    // a different settings object, so reopening for the same row keeps the
                    // existing editor instance.
                    if (_editorSlideInVm == null || !_editorSlideInVm.IsCurrent(_selectedWorkflowSettings))
                        EditorSlideIn =
                            new EditorSlideInViewModel(_service.WorkflowTriggerService, WorkflowTriggerShowModes.Edit,
                                _selectedWorkflowSettings);
                }

                RaisePropertyChanged(nameof(IsShowEditor));
            }
        }

        private EditorSlideInViewModel _editorSlideInVm;

        public EditorSlideInViewModel EditorSlideIn
        {
            get => _editorSlideInVm;
             private set
            {
                _editorSlideInVm = value;
                RaisePropertyChanged(nameof(EditorSlideIn));
            }
        }


        public ObservableCollection<ToolbarButtonItem> ToolbarItems { get; } =
            new ObservableCollection<ToolbarButtonItem>();

        public ObservableCollection<DistributionMatrixRowViewModel> ListOfWorkflowSettings { get; } =
            new ObservableCollection<DistributionMatrixRowViewModel>();

        public DmFiltersCache Filters { get; } = new DmFiltersCache();

        public DelegateCommand ShowOrHideFiltersCommand { get; }

        public DelegateCommand ApplyFiltersCommand { get; }

        public DelegateCommand ResetFiltersCommand { get; }

        public DelegateCommand ShowOrHideEditorCommand { get; }

        public DelegateCommand ApplyEditorCommand { get; }

        public DelegateCommand ShowInitiatedWorkflowsCommand { get; }

        public DistributionMatrixViewModel(DistributionMatrixService service, IDataObject workflowSettingsFolder)
        {
            _service = service;
            ShowOrHideFiltersCommand = new DelegateCommand(() =>
            {
                // The editor is closed first so both panels are never open at once.
                IsShowEditor = false;
                IsShowFilters = !IsShowFilters;
            });
            ApplyFiltersCommand = new DelegateCommand(() =>
            {
                // EndEdit(true) must run before the toggle, because closing the panel then calls
                // EndEdit(false) in the IsShowFilters setter.
                Filters.EndEdit(true);
                IsShowFilters = !IsShowFilters;
                // Assigning Filter makes the view re-evaluate every row; the predicate reads
                // Filters at evaluation time, so later filter edits take effect on the next
                // refresh.
                CollectionViewSource.GetDefaultView(ListOfWorkflowSettings).Filter = @object =>
                {
                    return ((DistributionMatrixRowViewModel)@object).ApplyFilters(Filters);
                };
            });
            // Reset changes only the filter values; the view is not refreshed until Apply is
            // pressed again.
            ResetFiltersCommand = new DelegateCommand(() => { Filters.Reset(); });
            ShowOrHideEditorCommand = new DelegateCommand(() =>
                {
                    IsShowFilters = false;
                    IsShowEditor = !IsShowEditor;
                },
                () => _selectedWorkflowSettings != null);
            ApplyEditorCommand = new DelegateCommand(() =>
            {
                // ApplyChanges is async void, so the panel closes without waiting for the save or
                // the row reload to finish.
                EditorSlideIn.ApplyChanges();
                IsShowEditor = false;
            });

            ShowInitiatedWorkflowsCommand = new DelegateCommand(() =>
                {
                    SelectedWorkflowSettings.ShowInitiatedWorkflows(
                        Resources.DistributionMatrixPage_ToolbarItem_InitiatedWorkflows_Title);
                }, 
                () => SelectedWorkflowSettings != null);
            
            ToolbarItems.Add(new ToolbarButtonItem("valvofen_filter")
            {
                ShowCaption = true,
                IsEnabled = true,
                Header = Resources.DistributionMatrixPage_ToolbarItem_Filter_Title,
                Icon = Icons.Instance.FilterSettingsIcon,
                Command = ShowOrHideFiltersCommand
            });
            ToolbarItems.Add(new ToolbarButtonItem("valvofen_editor")
            {
                ShowCaption = true,
                IsEnabled = true,
                Header = Resources.DistributionMatrixPage_ToolbarItem_Editor_Title,
                Icon = Icons.Instance.EditIcon,
                Command = ShowOrHideEditorCommand
            });
            ToolbarItems.Add(new ToolbarButtonItem("valvofen_initiatedWorkflows")
            {
                ShowCaption = true,
                IsEnabled = true,
                Header = Resources.DistributionMatrixPage_ToolbarItem_InitiatedWorkflows_Title,
                Icon = Icons.Instance.CreateWorkflowIcon,
                Command = ShowInitiatedWorkflowsCommand
            });

            // Not awaited: the constructor returns while rows are still loading, and they are
            // appended when the service call completes.
            InitAsync(workflowSettingsFolder);
        }
        
        private async void InitAsync(IDataObject workflowSettingsFolder)
        {
            // The shared template-loading lock on the row model class is reset before any new rows
            // are created.
            WorkflowSettingsRowModel.ResetLoadTemplatesLock();
            try
            {
                var list = await _service.GetListOfWorkflowSettings(Filters, workflowSettingsFolder);
                ListOfWorkflowSettings.AddRange(list.Select(wss => new DistributionMatrixRowViewModel(_service, wss)));
            }
            catch (Exception e)
            {
                // A failed load is only logged, leaving the page without the rows from this load.
                Logger.Error(e);
            }
        }
    }
}
