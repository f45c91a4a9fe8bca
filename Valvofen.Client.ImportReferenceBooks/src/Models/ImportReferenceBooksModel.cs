/*
 * Holds the state of the import dialog: the child types that the selected object's type allows,
 * the chosen Excel file and worksheet, and the row that carries macros. Setting a non-blank
 * FilePath opens the workbook, fills Worksheets with its sheet names and selects the first one.
 * The file must therefore be a readable workbook before a sheet can be chosen. Each settable
 * property raises a change notification for binding.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Ascon.Pilot.SDK;
using ClosedXML.Excel;
using Prism.Mvvm;

namespace Valvofen.Client.ImportReferenceBooks.Models
{
    public class ImportReferenceBooksModel : BindableBase
    {
        private IType _selectedType;
        private string _filePath;
        private ObservableCollection<string> _worksheets;
        private string _selectedWorksheet;
        private int _rowNumberWithMacros;

        public ObservableCollection<IType> Types { get; }

        public IType SelectedType
        {
            get => _selectedType;
            set
            {
                _selectedType = value;
                RaisePropertyChanged(nameof(SelectedType));
            }
        }

        public string FilePath
        {
            get => _filePath;
            set
            {
                _filePath = value;
                RaisePropertyChanged(nameof(FilePath));
                // A blank or null path skips loading the workbook, so the previous Worksheets list
                // and selection stay in place.
                if (!string.IsNullOrWhiteSpace(_filePath))
                {
                    SetWorksheets();
                }
            }
        }

        public ObservableCollection<string> Worksheets
        {
            get => _worksheets;
            private set
            {
                _worksheets = value;
                RaisePropertyChanged(nameof(Worksheets));
            }
        }

        public string SelectedWorksheet
        {
            get => _selectedWorksheet;
            set
            {
                _selectedWorksheet = value;
                RaisePropertyChanged(nameof(SelectedWorksheet));
            }
        }

        public int RowNumberWithMacros
        {
            get => _rowNumberWithMacros;
            set
            {
                _rowNumberWithMacros = value;
                RaisePropertyChanged(nameof(RowNumberWithMacros));
            }
        }

        public ImportReferenceBooksModel(IObjectsRepository repository, IDataObject selectedObject)
        {
            // Defaults to row 2, which is the row where the export writes its macros under the
            // title row.
            RowNumberWithMacros = 2;

            Types = new ObservableCollection<IType>();

            // Types lists each type allowed as a child of the selected object's type, in the order
            // the type reports them. SelectedType starts at the first of them, or null when there
            // are none.
            foreach (var typeId in selectedObject.Type.Children)
            {
                Types.Add(repository.GetType(typeId));
            }

            SelectedType = Types.FirstOrDefault();
        }

        /// <summary>
        /// If the file can't be opened as a workbook, the exception propagates out of the FilePath
        /// setter after the path has already been stored and announced.
        /// </summary>
        private void SetWorksheets()
        {
            using (var xlWorkbook = new XLWorkbook(_filePath))
            {
                Worksheets = new ObservableCollection<string>(xlWorkbook.Worksheets.Select(sw => sw.Name));
            }
            SelectedWorksheet = Worksheets.FirstOrDefault();
        }
    }
}
