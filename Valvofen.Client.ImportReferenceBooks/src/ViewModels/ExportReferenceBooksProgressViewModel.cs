/*
 * Adapts ExportReferenceBooksService to the shared OperationProgressViewModel so the progress
 * window can run the export, confirm closing and report success. The window title comes from the
 * export menu item resource.
 */
using System.Threading.Tasks;
using System.Windows;
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.ViewModels;
using Valvofen.Client.ImportReferenceBooks.Properties;
using Valvofen.Client.ImportReferenceBooks.Services;

namespace Valvofen.Client.ImportReferenceBooks.ViewModels
{
    public class ExportReferenceBooksProgressViewModel : OperationProgressViewModel
    {
        private readonly ExportReferenceBooksService _service;
        private readonly IPilotDialogService _pilotDialogService;

        public ExportReferenceBooksProgressViewModel(ExportReferenceBooksService service, IPilotDialogService pilotDialogService)
        {
            _service = service;
            _pilotDialogService = pilotDialogService;
            Title = Resources.MenuItem_ExportReferenceBooks;
        }

        public override Task Operation()
        {
            // The service gets the base class's cancellation token and this view model, so it can
            // observe cancellation and report progress through the window.
            return _service.ExportReferenceBooksAsync(CancellationTokenSource.Token, this);
        }

        public override MessageBoxResult WindowClosingConfirmation()
        {
            // Returns the user's Yes/No answer to a warning shown on closing; the caller decides
            // what that answer does.
            return MessageBox.Show(Resources.Window_ExportReferenceBooks_ClosingConfirmation, Title,
                MessageBoxButton.YesNo, MessageBoxImage.Warning);
        }

        public override void ShowSuccessMessage()
        {
            _pilotDialogService.ShowBalloon(Title, Resources.ExportReferenceBooks_Success, PilotBalloonIcon.Info);
        }
    }
}
