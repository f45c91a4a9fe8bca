using Valvofen.Client.Workflow.ViewModels.WorkflowTrigger;

namespace Valvofen.Client.Workflow.Views
{
    /// <summary>
    /// Окно создания и правки настроек маршрута (триггера)
    /// </summary>
    public partial class WorkflowSettingsWindow
    {
        public WorkflowSettingsWindow(WorkflowTriggerViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            // The view model closes the window through this action rather than by holding the
            // window itself.
            viewModel.SetViewCloseAction(Close);
        }
    }
}
