/*
 * Adapts ImportReferenceBooksService to OperationProgressViewModel for the progress window, in the
 * same way as the export view model but with import-specific resources.
 */
using System.Threading.Tasks;
using System.Windows;
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.ViewModels;
using Valvofen.Client.ImportReferenceBooks.Properties;
using Valvofen.Client.ImportReferenceBooks.Services;

namespace Valvofen.Client.ImportReferenceBooks.ViewModels
{
    public class ImportReferenceBooksProgressViewModel : OperationProgressViewModel
    {
        private readonly ImportReferenceBooksService _service;
        private readonly IPilotDialogService _pilotDialogService;

        public ImportReferenceBooksProgressViewModel(ImportReferenceBooksService service, IPilotDialogService pilotDialogService)
        {
            _service = service;
            _pilotDialogService = pilotDialogService;
            Title = Resources.MenuItem_ImportReferenceBooks;
        }

        public override Task Operation()
        {
            // Passing the base class's token lets the service notice cancellation requested
            // through the window's token source, and passing this lets it report progress.
            return _service.ImportReferenceBooksAsync(CancellationTokenSource.Token, this);
        }

        public override MessageBoxResult WindowClosingConfirmation()
        {
            // Returns the Yes/No answer to the closing warning without acting on it itself.
            return MessageBox.Show(Resources.Window_ImportReferenceBooks_ClosingConfirmation, Title,
                MessageBoxButton.YesNo, MessageBoxImage.Warning);
        }

        public override void ShowSuccessMessage()
        {
            // Success is reported as an info balloon through the Pilot dialog service rather than
            // as a message box.
            _pilotDialogService.ShowBalloon(Title, Resources.ImportReferenceBooks_Success, PilotBalloonIcon.Info);
        }
    }
}
