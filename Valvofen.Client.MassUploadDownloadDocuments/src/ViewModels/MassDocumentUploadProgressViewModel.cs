/*
 * Specialises the shared operation progress view model for mass document upload. Operation starts
 * the upload service with the base class's cancellation token and passes this instance as the
 * progress sink. The closing prompt is a Yes/No warning, and success is shown as a Pilot balloon
 * titled with the toolbar item name. The base class decides when each override is called.
 */
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.ViewModels;
using Valvofen.Client.MassUploadDownloadDocuments.Properties;
using Valvofen.Client.MassUploadDownloadDocuments.Services;
using Prism.Mvvm;
using System.Threading.Tasks;
using System.Windows;

namespace Valvofen.Client.MassUploadDownloadDocuments.ViewModels
{
    public class MassDocumentUploadProgressViewModel : OperationProgressViewModel
    {
        private readonly MassDocumentUploadService _service;
        private readonly IPilotDialogService _pilotDialogService;

        public MassDocumentUploadProgressViewModel(MassDocumentUploadService service, IPilotDialogService pilotDialogService)
        {
            _service = service;
            _pilotDialogService = pilotDialogService;
            Title = Resources.ToolbarItem_MassDocumentUpload;
        }
        public override Task Operation()
        {
            // The token and progress sink both belong to the base class, so cancelling through it
            // reaches the service.
            return _service.MassDocumentUploadAsync(CancellationTokenSource.Token, this);
        }
        public override MessageBoxResult WindowClosingConfirmation()        
        {
            return MessageBox.Show(Resources.MassDocumentUpload_ClosingConfirmation, Title,
                MessageBoxButton.YesNo, MessageBoxImage.Warning);
        }

        public override void ShowSuccessMessage()
        {
            _pilotDialogService.ShowBalloon(Title, Resources.MassDocumentUpload_Success, PilotBalloonIcon.Info);
        }
    }
}
