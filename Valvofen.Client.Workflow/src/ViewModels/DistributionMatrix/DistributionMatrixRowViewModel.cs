/*
 * Wraps one WorkflowSettingsRowModel as a row of the distribution matrix grid, passing the model's
 * values through and re-raising its PropertyChanged notifications under the same names. The row
 * also tests itself against the current filter selection, saves its model, and opens a tab of
 * initiated workflows for its template through the shared DistributionMatrixService.
 */
using System.Collections.ObjectModel;
using Ascon.Pilot.SDK;
using Valvofen.Client.Workflow.Models.DistributionMatrix;
using Valvofen.Client.Workflow.Services;
using Prism.Mvvm;

namespace Valvofen.Client.Workflow.ViewModels.DistributionMatrix
{
    public class DistributionMatrixRowViewModel : BindableBase
    {
        private readonly DistributionMatrixService _service;
        public WorkflowSettingsRowModel Model { get; }

        /// <summary>
        /// A new LinkViewModel is built on every read, pairing the display name with the settings
        /// object's Id.
        /// </summary>
        public LinkViewModel WorkflowSettingsName => new LinkViewModel(_service, Model.WorkflowSettingsName, Model.WorkflowSettings.Id);
        
        public IType WorkflowSettingsType => Model.WorkflowSettingsType;
        
        public string WorkflowSettingsTemplate => Model.WorkflowSettingsTemplate?.DisplayName;

        
        /// <summary>
        /// Read from a static collection on the model class, so every row exposes the same list of
        /// templates.
        /// </summary>
        public ObservableCollection<IDataObject> WorkflowSettingsTemplates => WorkflowSettingsRowModel.WorkflowSettingsTemplates;
        
        public IDataObject SelectedWorkflowSettingsTemplate
        {
            get => Model.SelectedWorkflowSettingsTemplate;
            set => Model.SelectedWorkflowSettingsTemplate = value;
        }
        
        public ObservableCollection<string> WorkflowSettingsAttrConf => Model.WorkflowSettingsAttrConf;
        

        public DistributionMatrixRowViewModel(DistributionMatrixService service, WorkflowSettingsRowModel rowModel)
        {
            _service = service;
            Model = rowModel;
            // Forwarding under the same name means the model's property names must match this view
            // model's for bindings to refresh.
            Model.PropertyChanged += (sender, args) => RaisePropertyChanged(args.PropertyName);
        }

        /// <summary>
        /// A criterion rejects the row only when both the row value and the filter value are set
        /// and their Ids differ; a null on either side lets that criterion pass. For example, row
        /// type A against filter type B hides the row, while a row without a type is kept.
        /// </summary>
        public bool ApplyFilters(DmFiltersCache dmFiltersCache)
        {
            if (Model.WorkflowSettingsType != null && dmFiltersCache.SelectedType != null)
            {
                if (!Model.WorkflowSettingsType.Id.Equals(dmFiltersCache.SelectedType.Id))
                    return false;
            }

            if (Model.WorkflowSettingsTemplate != null && dmFiltersCache.SelectedTemplate != null)
            {
                if (!Model.WorkflowSettingsTemplate.Id.Equals(dmFiltersCache.SelectedTemplate.Id))
                    return false;
            }

            return true;
        }

        public void SaveChanges()
        {
            Model?.SaveChanges();
        }

        public void ShowInitiatedWorkflows(string tabTitle)
        {
            // The new tab shows the page for this row's template, titled with tabTitle.
            _service.TabServiceProvider.OpenTabPage(tabTitle, new Views.InitiatedWorkflowsPage(_service, Model.WorkflowSettingsTemplate), false);
        }
    }
}
