/*
 * Progress view model for exporting comments to PDF. The base OperationProgressViewModel runs the
 * work, and this class supplies the operation, a Yes/No closing confirmation and a success
 * balloon. The service receives the base class's cancellation token and this object as its
 * progress target.
 */
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.ViewModels;
using Valvofen.Client.CRS.Properties;
using Valvofen.Client.CRS.Services;
using System.Threading.Tasks;
using System.Windows;

namespace Valvofen.Client.CRS.ViewModels
{
    public class ExportCommentsToPDFViewModel : OperationProgressViewModel
    {
        private readonly ExportCommentsToPDFService _service;
        private readonly IPilotDialogService _pilotDialogService;

        public ExportCommentsToPDFViewModel(ExportCommentsToPDFService service, IPilotDialogService pilotDialogService)
        {
            _service = service;
            _pilotDialogService = pilotDialogService;
            Title = Resources.Window_ExportCommentsToPDF_ProgressOfExecution;
        }

        public override Task Operation()
        {
            return _service.ExportCommentsToPDFAsync(CancellationTokenSource.Token, this);
        }

        /// <summary>
        /// Returns the user's Yes/No answer to the base class, which decides what to do when the
        /// window is closing.
        /// </summary>
        public override MessageBoxResult WindowClosingConfirmation()
        {
            return MessageBox.Show(Resources.Window_ExportCommentsToPDF_ClosingConfirmation, Title, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
        }

        public override void ShowSuccessMessage()
        {
            _pilotDialogService.ShowBalloon(Title, Resources.ExportCommentsToPDF_Success, PilotBalloonIcon.Info);
        }
    }
}
