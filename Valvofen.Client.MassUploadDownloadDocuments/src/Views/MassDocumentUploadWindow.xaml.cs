/*
 * Gives its MassDocumentUploadViewModel the window's Close method, so the view model can close the
 * window. Main reads ViewModel after ShowDialog returns.
 */
using Valvofen.Client.MassUploadDownloadDocuments.ViewModels;

namespace Valvofen.Client.MassUploadDownloadDocuments.Views
{
    public partial class MassDocumentUploadWindow
    {
        public MassDocumentUploadViewModel ViewModel { get; }
        
        public MassDocumentUploadWindow()
        {
            InitializeComponent();
            ViewModel = new MassDocumentUploadViewModel(Close);
            DataContext = ViewModel;
        }
    }
}
