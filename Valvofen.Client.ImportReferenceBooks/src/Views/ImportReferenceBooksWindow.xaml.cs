/*
 * A modal dialog that collects reference-book import settings into an ImportReferenceBooksModel
 * bound as its DataContext, and reports through IsContinue whether the user confirmed them. The
 * file button fills Model.FilePath from an Excel open dialog. OK validates the row number, type
 * and worksheet, and closes the window only when all of them pass.
 */
using System.Windows;
using System.Windows.Controls;
using Ascon.Pilot.SDK;
using Ascon.Pilot.Theme.Controls;
using Microsoft.Win32;
using Valvofen.Client.Base.Utils;
using Valvofen.Client.ImportReferenceBooks.Models;

namespace Valvofen.Client.ImportReferenceBooks.Views
{
    public partial class ImportReferenceBooksWindow : PureWindow
    {
        public ImportReferenceBooksModel Model { get; }

        /// <summary>
        /// Stays false unless OK passes validation, so closing the window in any other way tells
        /// the caller to abort.
        /// </summary>
        public bool IsContinue { get; private set; }

        public ImportReferenceBooksWindow(IObjectsRepository repository, Ascon.Pilot.SDK.IDataObject selectedObject)
        {
            InitializeComponent();
            Icon = Util.LoadProgramIcon();

            Model = new ImportReferenceBooksModel(repository, selectedObject);
            DataContext = Model;
        }

        private void OnSelectFileClick(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = Util.GetExcelFilters(),
                DefaultExt = Base.Properties.Resources.File_Excel_DefaultExt
            };
            if (openFileDialog.ShowDialog(this) == true)
            {
                Model.FilePath = openFileDialog.FileName;
            }
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // The row number must bind without a validation error and also be positive; for
            // example, 0 makes the hint visible and keeps the window open.
            var isRowNumberValid = !Validation.GetHasError(RowNumberWithMacrosTextBox) && Model.RowNumberWithMacros > 0;
            RowNumberWithMacrosValidation.Visibility = isRowNumberValid ? Visibility.Collapsed : Visibility.Visible;
            // A missing type or a blank worksheet also keeps the window open.
            if (!isRowNumberValid || Model.SelectedType == null || string.IsNullOrWhiteSpace(Model.SelectedWorksheet))
                return;

            IsContinue = true;
            Close();
        }
    }
}
