/*
 * Carries the upload dialog's settings: the source file path, two publishing flags and the file
 * placement mode. Each setting raises a change notification for WPF bindings. The setters notify
 * on every assignment, even when the value is unchanged, unlike Prism's SetProperty.
 */
using Valvofen.Client.MassUploadDownloadDocuments.Enums;
using Prism.Mvvm;

namespace Valvofen.Client.MassUploadDownloadDocuments.Models
{
    public class MassDocumentUploadModel:BindableBase
    {
        private string _filePath;
        public string FilePath
        {
            get => _filePath;
            set
            {
                // The path is stored as given, and nothing here checks that it exists.
                _filePath = value;
                RaisePropertyChanged(nameof(FilePath));
            }
        }

        private bool _needPublishFile;
        public bool NeedPublishFile
        {
            get => _needPublishFile;
            set
            {
                _needPublishFile = value;
                RaisePropertyChanged(nameof(NeedPublishFile));
            }
        }

        private bool _publicFirstFile;
        public bool PublicFirstFile
        {
            get => _publicFirstFile;
            set
            {
                _publicFirstFile = value;
                RaisePropertyChanged(nameof(PublicFirstFile));
            }
        }

        private FilePlacementModes _filePlacementMode;
        public FilePlacementModes FilePlacementMode
        {
            get => _filePlacementMode;
            set
            {
                _filePlacementMode = value;
                RaisePropertyChanged(nameof(FilePlacementMode));
            }
        }
    }
}
