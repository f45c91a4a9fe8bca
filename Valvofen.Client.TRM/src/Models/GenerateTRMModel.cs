/*
 * Holds seven bindable boolean flags for a view to bind to. Each setter stores the value and
 * raises PropertyChanged for its own property name on every assignment. The class keeps no
 * relation between the flags, so setting one never changes another.
 */
using Prism.Mvvm;

namespace Valvofen.Client.TRM.Models
{
    public class GenerateTRMModel : BindableBase
    {
        /// <summary>
        /// Starts true, while the other two document-file flags start false.
        /// </summary>
        private bool _isAllDocumentFiles = true;
        private bool _isDocumentFiles;
        private bool _isPdfDocumentFiles;
        /// <summary>
        /// Starts true, while the other two link-file flags start false.
        /// </summary>
        private bool _isAllDocumentLinkFiles = true;
        private bool _isDocumentLinkFiles;
        private bool _isPdfDocumentLinkFiles;
        /// <summary>
        /// Starts true like the two IsAll flags; the remaining four start false.
        /// </summary>
        private bool _isDocumentSourceFile = true;

        public bool IsDocumentFiles
        {
            get => _isDocumentFiles;
            set
            {
                // Assigns and notifies unconditionally, unlike BindableBase.SetProperty, which
                // skips the event when the value is unchanged.
                _isDocumentFiles = value;
                RaisePropertyChanged(nameof(IsDocumentFiles));
            }
        }

        public bool IsAllDocumentFiles
        {
            get => _isAllDocumentFiles;
            set
            {
                _isAllDocumentFiles = value;
                RaisePropertyChanged(nameof(IsAllDocumentFiles));
            }
        }

        public bool IsPdfDocumentFiles
        {
            get => _isPdfDocumentFiles;
            set
            {

                _isPdfDocumentFiles = value;
                RaisePropertyChanged(nameof(IsPdfDocumentFiles));
            }
        }

        public bool IsDocumentLinkFiles
        {
            get => _isDocumentLinkFiles;
            set
            {
                _isDocumentLinkFiles = value;
                RaisePropertyChanged(nameof(IsDocumentLinkFiles));
            }
        }

        public bool IsAllDocumentLinkFiles
        {
            get => _isAllDocumentLinkFiles;
            set
            {
                _isAllDocumentLinkFiles = value;
                RaisePropertyChanged(nameof(IsAllDocumentLinkFiles));
            }
        }

        public bool IsPdfDocumentLinkFiles
        {
            get => _isPdfDocumentLinkFiles;
            set
            {
                _isPdfDocumentLinkFiles = value;
                RaisePropertyChanged(nameof(IsPdfDocumentLinkFiles));
            }
        }

        public bool IsDocumentSourceFile
        {
            get => _isDocumentSourceFile;
            set
            {
                _isDocumentSourceFile = value;
                RaisePropertyChanged(nameof(IsDocumentSourceFile));
            }
        }
    }
}
