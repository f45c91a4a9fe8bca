/*
 * Specialises the shared operation progress view model for uploading a structure together with its
 * documents. Operation starts UploadStructureAndDocumentsService with the base class's
 * cancellation token and passes this instance as the progress sink. The closing prompt is a Yes/No
 * warning, and success is reported with a Pilot balloon titled with the toolbar item name. The
 * base class decides when each override is called.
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
    public class UploadStructureAndDocumentsViewModel : OperationProgressViewModel
    {
        private readonly UploadStructureAndDocumentsService _service;
        private readonly IPilotDialogService _pilotDialogService;

        public UploadStructureAndDocumentsViewModel(UploadStructureAndDocumentsService service, IPilotDialogService pilotDialogService)
        {
            _service = service;
            _pilotDialogService = pilotDialogService;
            Title = Resources.ToolbarItem_UploadStructureAndDocuments;
        }
        public override Task Operation()
        {
            // The token and progress sink both belong to the base class, so cancelling there
            // reaches the service.
            return _service.UploadStructureAndDocumentsAsync(CancellationTokenSource.Token, this);
        }
        public override MessageBoxResult WindowClosingConfirmation()
        {
            return MessageBox.Show(Resources.UploadStructureAndDocuments_ClosingConfirmation, Title,
                MessageBoxButton.YesNo, MessageBoxImage.Warning);
        }

        public override void ShowSuccessMessage()
        {
            _pilotDialogService.ShowBalloon(Title, Resources.UploadStructureAndDocuments_Success, PilotBalloonIcon.Info);
        }
    }
}
