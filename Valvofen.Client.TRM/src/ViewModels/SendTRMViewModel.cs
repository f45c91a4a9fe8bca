/*
 * Progress view model for sending a TRM document. Its Operation runs SendTRMService with the base
 * class cancellation token. Closing the window is confirmed through a Yes/No warning box, and
 * success is reported as a Pilot balloon.
 */
using System.Threading.Tasks;
using System.Windows;
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.ViewModels;
using Valvofen.Client.TRM.Properties;
using Valvofen.Client.TRM.Services;

namespace Valvofen.Client.TRM.ViewModels
{
    public class SendTRMViewModel : OperationProgressViewModel
    {
        private readonly SendTRMService _service;
        private readonly IPilotDialogService _pilotDialogService;

        public SendTRMViewModel(SendTRMService service, IPilotDialogService pilotDialogService)
        {
            _service = service;
            _pilotDialogService = pilotDialogService;
            // The title reuses the toolbar header text, so the window, the warning box and the
            // balloon share it.
            Title = Resources.ToolbarItem_SendTRM;
        }

        public override Task Operation()
        {
            // Passes itself to the service together with the base class cancellation token.
            return _service.SendTRMAsync(CancellationTokenSource.Token, this);
        }

        public override MessageBoxResult WindowClosingConfirmation()
        {
            return MessageBox.Show(Resources.Window_SendTRM_ClosingConfirmation, Title,
                MessageBoxButton.YesNo, MessageBoxImage.Warning);
        }

        public override void ShowSuccessMessage()
        {
            _pilotDialogService.ShowBalloon(Title, Resources.SendTRM_Success, PilotBalloonIcon.Info);
        }
    }
}
