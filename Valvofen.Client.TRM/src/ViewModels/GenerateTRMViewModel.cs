/*
 * Backs the generate options dialog by exposing GenerateTRMModel flags for binding. Its execute
 * command is enabled only when at least one of the document files, linked document files or source
 * file flags is set. Running the command sets IsContinue and closes the dialog, which is how Main
 * decides whether to proceed.
 */
using System;
using Valvofen.Client.TRM.Models;
using Prism.Commands;
using Prism.Mvvm;

namespace Valvofen.Client.TRM.ViewModels
{
    public class GenerateTRMViewModel : BindableBase
    {
        public GenerateTRMModel Model { get; }

        public bool IsDocumentFiles
        {
            get => Model.IsDocumentFiles;
            set
            {
                Model.IsDocumentFiles = value;
                // The command's CanExecute reads this flag, so it must be re-evaluated on every
                // change; the all and pdf sub-options do not affect it and skip this.
                ExecuteCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsAllDocumentFiles
        {
            get => Model.IsAllDocumentFiles;
            set => Model.IsAllDocumentFiles = value;
        }

        public bool IsPdfDocumentFiles
        {
            get => Model.IsPdfDocumentFiles;
            set => Model.IsPdfDocumentFiles = value;
        }

        public bool IsDocumentLinkFiles
        {
            get => Model.IsDocumentLinkFiles;
            set
            {
                Model.IsDocumentLinkFiles = value;
                ExecuteCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsAllDocumentLinkFiles
        {
            get => Model.IsAllDocumentLinkFiles;
            set => Model.IsAllDocumentLinkFiles = value;
        }

        public bool IsPdfDocumentLinkFiles
        {
            get => Model.IsPdfDocumentLinkFiles;
            set => Model.IsPdfDocumentLinkFiles = value;
        }

        public bool IsDocumentSourceFile
        {
            get => Model.IsDocumentSourceFile;
            set
            {
                Model.IsDocumentSourceFile = value;
                ExecuteCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Stays false unless ExecuteCommand ran, so closing the window any other way cancels
        /// generation.
        /// </summary>
        public bool IsContinue { get; private set; }

        public DelegateCommand ExecuteCommand { get; }

        public GenerateTRMViewModel(Action closeAction)
        {
            Model = new GenerateTRMModel();
            // Property changes raised by the model are re-raised on this view model under the same
            // property name, so bindings refresh.
            Model.PropertyChanged += (sender, args) => RaisePropertyChanged(args.PropertyName);

            ExecuteCommand = new DelegateCommand(
                () =>
                {
                    // Set before closing, because Main reads it right after ShowDialog returns.
                    IsContinue = true;
                    closeAction.Invoke();
                },
                () => IsDocumentFiles || IsDocumentLinkFiles || IsDocumentSourceFile);
        }
    }
}
