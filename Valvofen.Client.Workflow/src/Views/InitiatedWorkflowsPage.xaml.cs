/*
 * Code-behind for the related-workflows tab; it forwards grid edit events and executor clicks to
 * the row view models of an InitiatedWorkflowsViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using Ascon.Pilot.SDK;
using Valvofen.Client.Workflow.Services;
using Valvofen.Client.Workflow.ViewModels.InitiatedWorkflow;

namespace Valvofen.Client.Workflow.Views
{
    /// <summary>
    /// Вкладка "Связанные процессы"
    /// </summary>
    public partial class InitiatedWorkflowsPage
    {
        private readonly InitiatedWorkflowsViewModel _viewModel;

        public InitiatedWorkflowsPage(DistributionMatrixService service, Ascon.Pilot.SDK.IDataObject dataObject)
        {
            InitializeComponent();
            _viewModel = new InitiatedWorkflowsViewModel(service, dataObject);
            DataContext = _viewModel;
            // The first grid column is hidden when the view model reports that no source column is
            // needed, so that column must stay first in the XAML.
            InitiatedWorkflowsGrid.Columns[0].Visibility = _viewModel.ShowSourceColumn ? Visibility.Visible : Visibility.Collapsed;
        }

        private void DataGrid_OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            (e.Row.Item as InitiatedWorkflowRowViewModel)?.BeginEdit();
        }

        /// <summary>
        /// Each BeginEdit is paired with this EndEdit, which is told whether the row edit was
        /// committed or cancelled.
        /// </summary>
        private void DataGrid_OnRowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            (e.Row.Item as InitiatedWorkflowRowViewModel)?.EndEdit(e.EditAction == DataGridEditAction.Commit);
        }

        /// <summary>
        /// The clicked element's DataContext identifies the row, and that row then changes its own
        /// task executor.
        /// </summary>
        private void TaskExecutor_OnClick(object sender, RoutedEventArgs e)
        {
            ((sender as FrameworkContentElement)?.DataContext as InitiatedWorkflowRowViewModel)?.ChangeTaskExecutor();
        }
    }
}
