/*
 * Progress view model for updating comments. It runs UpdateCommentsService through the
 * OperationProgressViewModel base, with the base cancellation token and itself as the progress
 * target. It asks for Yes/No confirmation when the window is closing and shows an info balloon
 * when the update succeeds.
 */
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.ViewModels;
using Valvofen.Client.CRS.Properties;
using Valvofen.Client.CRS.Services;
using System.Threading.Tasks;
using System.Windows;

namespace Valvofen.Client.CRS.ViewModels
{
    public class UpdateCommentsViewModel : OperationProgressViewModel
    {
        private readonly UpdateCommentsService _service;
        private readonly IPilotDialogService _pilotDialogService;

        public UpdateCommentsViewModel(UpdateCommentsService service, IPilotDialogService pilotDialogService)
        {
            _service = service;
            _pilotDialogService = pilotDialogService;
            Title = Resources.ToolbarItem_UpdateComments;
        }

        public override Task Operation()
        {
            return _service.UpdateCommentsAsync(CancellationTokenSource.Token, this);
        }

        public override MessageBoxResult WindowClosingConfirmation()
        {
            // The answer is returned for the base class to act on while the window is closing.
            return MessageBox.Show(Resources.Window_UpdateComments_ClosingConfirmation, Title, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
        }

        public override void ShowSuccessMessage()
        {
            _pilotDialogService.ShowBalloon(Title, Resources.UpdateComments_Success, PilotBalloonIcon.Info);
        }
    }
}
