/*
 * Edit-mode trigger panel tied to one distribution matrix row: it edits that row's workflow
 * settings object and, after saving, reloads the row model so the grid shows the new values.
 */
using Valvofen.Client.Workflow.Enums;
using Valvofen.Client.Workflow.Services;
using Valvofen.Client.Workflow.ViewModels.WorkflowTrigger;

namespace Valvofen.Client.Workflow.ViewModels.DistributionMatrix
{
    public class EditorSlideInViewModel : WorkflowTriggerControlViewModel
    {
        private readonly DistributionMatrixRowViewModel _rowViewModel;
        public EditorSlideInViewModel(WorkflowTriggerService service, WorkflowTriggerShowModes showMode, DistributionMatrixRowViewModel rowViewModel)
            : base(service, showMode, rowViewModel.Model.WorkflowSettings)
        {
            _rowViewModel = rowViewModel;
        }

        public bool IsCurrent(DistributionMatrixRowViewModel rowViewModel)
        {
            // A null Model.Id never matches, which forces a new slide-in.
            return Model.Id != null && Model.Id.Equals(rowViewModel.Model.WorkflowSettings.Id);
        }

        public async void ApplyChanges()
        {
            // The save is awaited so the reload reads the stored result.
            await Model.SaveChanges();
            _rowViewModel.Model.Reload();
        }
    }
}
