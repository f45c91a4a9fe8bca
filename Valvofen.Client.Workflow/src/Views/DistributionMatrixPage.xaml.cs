/*
 * Code-behind for the distribution matrix tab: it binds a DistributionMatrixViewModel for the
 * given folder and saves a row as soon as one of its cell edits is committed.
 */
using System.Windows.Controls;
using Ascon.Pilot.SDK;
using Valvofen.Client.Workflow.Services;
using Valvofen.Client.Workflow.ViewModels.DistributionMatrix;

namespace Valvofen.Client.Workflow.Views
{
    /// <summary>
    /// Вкладка "Матрица распределений"
    /// </summary>
    public partial class DistributionMatrixPage
    {
        public DistributionMatrixPage(DistributionMatrixService service, IDataObject workflowSettingsFolder)
        {
            InitializeComponent();
            DataContext = new DistributionMatrixViewModel(service, workflowSettingsFolder);
        }

        private void DataGrid_OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Cancelled edits save nothing, and items that are not row view models are skipped by
            // the as-cast.
            if (e.EditAction == DataGridEditAction.Commit)
                (e.Row.Item as DistributionMatrixRowViewModel)?.SaveChanges();
        }
    }
}
