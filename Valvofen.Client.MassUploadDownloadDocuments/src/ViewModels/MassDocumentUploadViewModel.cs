/*
 * Backs the upload setup dialog. The user picks an Excel file, a file placement mode and
 * publishing options, all stored in MassDocumentUploadModel, whose notifications are re-raised
 * under the same names. Upload does not start any work. It only records that the dialog was
 * confirmed and closes it through the supplied action, leaving Model and IsClickOnExecutionCommand
 * for whoever opened the dialog.
 */
using Valvofen.Client.Base;
using Valvofen.Client.MassUploadDownloadDocuments.Enums;
using Valvofen.Client.MassUploadDownloadDocuments.Models;
using System;
using Prism.Commands;
using Prism.Mvvm;
using Util = Valvofen.Client.Base.Utils.Util;

namespace Valvofen.Client.MassUploadDownloadDocuments.ViewModels
{
    public class MassDocumentUploadViewModel : BindableBase
    {
        public MassDocumentUploadModel Model { get; }
        /// <summary>
        /// Set only by UploadCommand, so it stays false when the window is closed any other way.
        /// </summary>
        public bool IsClickOnExecutionCommand { get; private set; }

        #region Заглушки для Model
        public string FilePath
        {
            get => Model.FilePath;
            private set
            {
                Model.FilePath = value;
                // Upload needs a non-blank path, so every path change re-checks it.
                UploadCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// The three Fpm flags form a radio group over one enum. Only a true write changes the
        /// mode, so a false write, for example when another button takes the check, never clears
        /// the choice. For example, setting FpmToLinkedFolder to true stores ToLinkedFolder, and a
        /// later false to FpmStandard leaves it there. Each setter raises only its own name.
        /// </summary>
        public bool FpmStandard
        {
            get => Model.FilePlacementMode == FilePlacementModes.Standard;
            set { if (value) { Model.FilePlacementMode = FilePlacementModes.Standard; } RaisePropertyChanged(nameof(FpmStandard)); }
        }
        public bool FpmToLinkedFolder
        {
            get => Model.FilePlacementMode == FilePlacementModes.ToLinkedFolder;
            set { if (value) { Model.FilePlacementMode = FilePlacementModes.ToLinkedFolder; } RaisePropertyChanged(nameof(FpmToLinkedFolder)); }
        }
        public bool FpmToProjectFolder
        {
            get => Model.FilePlacementMode == FilePlacementModes.ToProjectFolder;
            set { if (value) { Model.FilePlacementMode = FilePlacementModes.ToProjectFolder; } RaisePropertyChanged(nameof(FpmToProjectFolder)); }
        }
        public bool NeedPublishFile
        {
            get => Model.NeedPublishFile;
            set => Model.NeedPublishFile = value;
        }
        public bool PublicFirstFile
        {
            get => Model.PublicFirstFile;
            set => Model.PublicFirstFile = value;
        }
        #endregion
        public MassDocumentUploadViewModel(Action closeAction)
        {
            Model = new MassDocumentUploadModel();
            Model.PropertyChanged += (sender, args) => this.RaisePropertyChanged(args.PropertyName);

            SelectFileCommand = new DelegateCommand(() =>
            {
                using (var dialog = new System.Windows.Forms.OpenFileDialog
                {
                    Filter = Util.GetExcelFilters(),
                    DefaultExt = Base.Properties.Resources.File_Excel_DefaultExt
                })
                {
                    // Cancelling the dialog keeps the previously chosen path.
                    if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return;
                    }

                    FilePath = dialog.FileName;
                }
            });

            UploadCommand = new DelegateCommand(() =>
                {
                    // The flag is set before closing, so it is already true when the close action
                    // runs.
                    IsClickOnExecutionCommand= true;
                    closeAction.Invoke();
                },
                () => !string.IsNullOrWhiteSpace(FilePath));
        }

        #region Binding команд 
        public DelegateCommand SelectFileCommand { get; }
        public DelegateCommand UploadCommand { get; }
        #endregion
    }
}
