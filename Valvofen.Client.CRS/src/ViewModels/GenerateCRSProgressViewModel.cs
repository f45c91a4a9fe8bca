/*
 * Progress view model for generating a CRS. It plugs GenerateCRSService into the
 * OperationProgressViewModel base, passing the base cancellation token and itself as the progress
 * target. It also supplies a Yes/No confirmation when the window is closing and an info balloon on
 * success.
 */
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.ViewModels;
using Valvofen.Client.CRS.Properties;
using Valvofen.Client.CRS.Services;
using System.Threading.Tasks;
using System.Windows;

namespace Valvofen.Client.CRS.ViewModels
{
    public class GenerateCRSProgressViewModel : OperationProgressViewModel
    {
        private readonly GenerateCRSService _service;
        private readonly IPilotDialogService _pilotDialogService;

        public GenerateCRSProgressViewModel(GenerateCRSService service, IPilotDialogService pilotDialogService)
        {
            _service = service;
            _pilotDialogService = pilotDialogService;
            Title = Resources.ToolbarItem_GenerateCRS;
        }

        public override Task Operation()
        {
            // The service was built with the states chosen in GenerateCRSWindow, so it needs
            // nothing more here.
            return _service.GenerateCRSAsync(CancellationTokenSource.Token, this);
        }

        public override MessageBoxResult WindowClosingConfirmation()
        {
            return MessageBox.Show(Resources.Window_GenerateCRS_ClosingConfirmation, Title, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
        }

        public override void ShowSuccessMessage()
        {
            _pilotDialogService.ShowBalloon(Title, Resources.GenerateCRS_Success, PilotBalloonIcon.Info);
        }
    }
}
