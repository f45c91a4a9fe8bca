/*
 * Lists the workflows linked to one object in a filterable grid with a toolbar filter button.
 * Opening the filter panel starts an edit on the shared filter cache, and closing it ends the edit
 * without saving. Applying saves the edit, closes the panel and installs a row predicate on the
 * grid's default collection view. Rows are loaded asynchronously after construction. Workflows
 * initiated from a template are loaded when the object is a task template, and related workflows
 * otherwise.
 */
using Ascon.Pilot.SDK;
using Ascon.Pilot.Theme;
using Valvofen.Client.Base;
using Valvofen.Client.Base.Models.Toolbar;
using Valvofen.Client.Workflow.Models.InitiatedWorkflow;
using Valvofen.Client.Workflow.Properties;
using Valvofen.Client.Workflow.Services;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;

namespace Valvofen.Client.Workflow.ViewModels.InitiatedWorkflow
{
    public class InitiatedWorkflowsViewModel : BindableBase
    {
        private bool _isShowFilters;

        public InitiatedWorkflowsViewModel(DistributionMatrixService service, IDataObject dataObject)
        {
            // The source column is hidden only when the object is itself a task template.
            ShowSourceColumn = !"Task_template_05339782-CCBA-4786-80C3-0F6C7E0EF3C5".Equals(dataObject.Type.Name);
            RaisePropertyChanged(nameof(ShowSourceColumn));

            ShowOrHideFiltersCommand = new DelegateCommand(() =>
            {
                IsShowFilters = !IsShowFilters;
            });
            ApplyFiltersCommand = new DelegateCommand(() =>
            {
                // Saves the edits before toggling, because closing the panel through IsShowFilters
                // calls EndEdit(false).
                Filters.EndEdit(true);
                IsShowFilters = !IsShowFilters;

                var collectionView = CollectionViewSource.GetDefaultView(InitiatedWorkflows);
                // Setting Filter makes the default view re-evaluate every row against the current
                // Filters cache.
                collectionView.Filter = @object =>
                {
                    var initiatedWorkflow = (InitiatedWorkflowRowViewModel)@object;
                    return initiatedWorkflow.ApplyFilters(Filters);
                };
            });
            ResetFiltersCommand = new DelegateCommand(() =>
            {
                Filters.Reset();
            });

            ToolbarItems.Add(new ToolbarButtonItem("valvofen_filter")
            {
                ShowCaption = true,
                IsEnabled = true,
                Header = Resources.DistributionMatrixPage_ToolbarItem_Filter_Title,
                Icon = Icons.Instance.FilterSettingsIcon,
                Command = ShowOrHideFiltersCommand
            });

            // Starts loading without awaiting it, so rows appear in InitiatedWorkflows after the
            // constructor returns.
            InitAsync(service, dataObject);
        }

        /// <summary>
        /// Exceptions are caught and logged here, because an async void method has no task to carry
        /// them to a caller.
        /// </summary>
        private async void InitAsync(DistributionMatrixService service, IDataObject dataObject)
        {
            try
            {
                IEnumerable<InitiatedWorkflowModel> initiatedWorkflows;
                if ("Task_template_05339782-CCBA-4786-80C3-0F6C7E0EF3C5".Equals(dataObject.Type.Name))
                {
                    initiatedWorkflows = await service.GetInitiatedWorkflows(Filters, dataObject);
                }
                else
                {
                    initiatedWorkflows = await service.GetRelatedWorkflow(Filters, dataObject);
                }
                InitiatedWorkflows.AddRange(initiatedWorkflows.Select(iws => new InitiatedWorkflowRowViewModel(service, iws)));
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        public ObservableCollection<ToolbarButtonItem> ToolbarItems { get; } = new ObservableCollection<ToolbarButtonItem>();
        public ObservableCollection<InitiatedWorkflowRowViewModel> InitiatedWorkflows { get; } = new ObservableCollection<InitiatedWorkflowRowViewModel>();
        public IwFiltersCache Filters { get; } = new IwFiltersCache();

        public bool ShowSourceColumn { get; }

        /// <summary>
        /// The setter couples visibility to the edit cycle: showing calls BeginEdit, and hiding
        /// calls EndEdit(false), which discards unsaved changes.
        /// </summary>
        public bool IsShowFilters
        {
            get { return _isShowFilters; }
            private set
            {
                _isShowFilters = value;
                RaisePropertyChanged();
                if (_isShowFilters)
                {
                    Filters.BeginEdit();
                }
                else
                {
                    Filters.EndEdit(false);
                }
            }
        }

        public DelegateCommand ShowOrHideFiltersCommand { get; }
        public DelegateCommand ApplyFiltersCommand { get; }
        public DelegateCommand ResetFiltersCommand { get; }
    }
}
