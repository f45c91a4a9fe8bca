/*
 * Progress view model for TRM generation. Its Operation runs GenerateTRMService with the base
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
    public class GenerateTRMProgressViewModel : OperationProgressViewModel
    {
        private readonly GenerateTRMService _service;
        private readonly IPilotDialogService _pilotDialogService;

        public GenerateTRMProgressViewModel(GenerateTRMService service, IPilotDialogService pilotDialogService)
        {
            _service = service;
            _pilotDialogService = pilotDialogService;
            // The title reuses the toolbar header text, so the window, the warning box and the
            // balloon all carry the command's name.
            Title = Resources.ToolbarItem_GenerateTRM;
        }

        public override Task Operation()
        {
            // Passes itself to the service with the token; the options chosen in GenerateTRMWindow
            // reached the service through its constructor in Main.
            return _service.GenerateTRMAsync(CancellationTokenSource.Token, this);
        }

        public override MessageBoxResult WindowClosingConfirmation()
        {
            return MessageBox.Show(Resources.Window_GenerateTRM_ClosingConfirmation, Title,
                MessageBoxButton.YesNo, MessageBoxImage.Warning);
        }

        public override void ShowSuccessMessage()
        {
            _pilotDialogService.ShowBalloon(Title, Resources.GenerateTRM_Success, PilotBalloonIcon.Info);
        }
    }
}
