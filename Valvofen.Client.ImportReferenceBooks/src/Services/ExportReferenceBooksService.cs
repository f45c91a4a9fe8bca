/*
 * Writes the items of one reference-book folder to a new Excel workbook in the layout the import
 * reads back. Row 1 holds attribute titles, row 2 holds the macros naming each attribute, and
 * items start at row 3. ExcelExportManager receives the macros while the header is built, and its
 * MacrosInOrder then drives the body columns. Header and body therefore stay aligned only while
 * both walk the same attribute order and add the same extra user-state column. Cancellation is
 * checked before each attribute, item and cell.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using ClosedXML.Excel;
using Valvofen.Client.Base.Args;
using Valvofen.Client.Base.Loaders;
using Valvofen.Client.Base.Managers;
using Valvofen.Client.Base.Extensions;
using System.Collections.Generic;

namespace Valvofen.Client.ImportReferenceBooks.Services
{
    public class ExportReferenceBooksService
    {
        private readonly IObjectsRepository _repository;
        private readonly string _filePath;
        private readonly IDataObject _selectedReferenceBookFolder;

        public ExportReferenceBooksService(IObjectsRepository repository, IDataObject selectedReferenceBookFolder, string filePath)
        {
            _repository = repository;
            _selectedReferenceBookFolder = selectedReferenceBookFolder;
            _filePath = filePath;
        }

        public async Task ExportReferenceBooksAsync(CancellationToken token, IProgress<ProgressReportArgs> progress)
        {
            progress.Report(new ProgressReportArgs { IsIndeterminate = true, Text = "Подготовка..." });

            // Only the first allowed child type is exported, and First throws if the folder type
            // has none. Children of other types are dropped by the loader predicate.
            var childrenTypeId = _selectedReferenceBookFolder.Type.Children.First();
            var childrenType = _repository.GetType(childrenTypeId);
            var objectLoader = new DataObjectLoader(_repository);
            var exportData = await objectLoader.Load(_selectedReferenceBookFolder.Children,
                objectFromRepo => childrenTypeId == objectFromRepo.Type.Id);
            token.ThrowIfCancellationRequested();

            var excelExportManager = new ExcelExportManager(_repository, true);

            progress.Report(new ProgressReportArgs { Text = "Создание книги" });
            using (var book = new XLWorkbook())
            {
                progress.Report(new ProgressReportArgs { Text = "Создание листа" });
                var worksheetName = _selectedReferenceBookFolder.Type.Title;
                // Excel limits sheet names to 31 characters, so longer titles are cut to 28
                // characters plus three dots. For example, a 40-character title becomes 31
                // characters.
                if (worksheetName.Length > 31)
                {
                    worksheetName = worksheetName.Substring(0, 28) + "...";
                }
                var worksheet = book.AddWorksheet(worksheetName);
                int numColumn = 1;
                var macrosWithUsers = new HashSet<string>();
                #region Header

                progress.Report(new ProgressReportArgs { Text = "Заполнение шапки" });
                // Validation is off while macros are registered for the header and is switched
                // back on before values are collected.
                excelExportManager.MacroManager.MacroValidation = false;
                foreach (var attribute in childrenType.Attributes
                    .Where(w => !w.IsService))
                {
                    token.ThrowIfCancellationRequested();

                    var macro = MacroManager.BuildMacro(childrenType, attribute);
                    excelExportManager.AddMacro(macro);

                    // A user-state attribute takes two columns. The first shows the macro and
                    // later receives user names. The second repeats the title over a blank macro
                    // cell, because macro is set to null, and later receives the raw value.
                    if (attribute.Type == AttributeType.UserState)
                    {
                        SetHeaderCellValue(worksheet.Cell(1, numColumn), attribute.Title);
                        SetHeaderCellValue(worksheet.Cell(2, numColumn), macro);
                        macrosWithUsers.Add(macro);
                        macro = null;
                        numColumn++;
                    }

                    SetHeaderCellValue(worksheet.Cell(1, numColumn), attribute.Title);
                    SetHeaderCellValue(worksheet.Cell(2, numColumn), macro);
                    numColumn++;
                }
                #endregion

                #region Body
                progress.Report(new ProgressReportArgs
                {
                    Text = "Запись элементов справочника",
                    Minimum = 0,
                    Maximum = exportData.Count,
                    Value = 0,
                    IsIndeterminate = false
                });
                excelExportManager.MacroManager.MacroValidation = true;

                // Rows 1 and 2 are the header, so numRow - 3 is the count of items already
                // written. After the first item, numRow is 4 and the reported value is 1.
                int numRow = 3;

                foreach (var exportObject in exportData)
                {
                    progress.Report(new ProgressReportArgs { Text = "Обработка и запись: " + exportObject.DisplayName });
                    token.ThrowIfCancellationRequested();
                    var exportValues = await excelExportManager.CollectAttributeValues(exportObject, token);
                    numColumn = 1;
                    foreach (var macroInfo in excelExportManager.MacroManager.MacrosInOrder)
                    {
                        token.ThrowIfCancellationRequested();
                        // A macro with no collected value leaves exportValue null, and
                        // SetCellValue then only draws borders.
                        exportValues.TryGetValue(macroInfo.Macro, out var exportValue);

                        // The extra column gets the names from UserStateInfo, or stays empty if
                        // the value is of another type. Both columns advance numColumn, matching
                        // the two header columns.
                        if (macrosWithUsers.Contains(macroInfo.Macro))
                        {
                            var userNames = (exportValue as ExportManager.UserStateInfo)?.GetStringNames();
                            SetCellValue(worksheet.Cell(numRow, numColumn++), userNames);
                        }

                        SetCellValue(worksheet.Cell(numRow, numColumn++), exportValue);
                    }
                    numRow++;
                    progress.Report(new ProgressReportArgs { Value = numRow - 3 });
                }
                #endregion
                // The file is written only here, so a run cancelled earlier writes nothing. An
                // existing file at the path is overwritten.
                book.SaveAs(_filePath);
            }
        }

        /// <summary>
        /// A null header leaves the cell empty but still bold and bordered, as with the blank macro
        /// cell of a user-state column.
        /// </summary>
        private static void SetHeaderCellValue(IXLCell cell, string header)
        {
            if (header != null)
            {
                cell.SetValue(XLCellValue.FromObject(header));
            }
            cell.Style.Font.Bold = true;
            cell.Style.Border.LeftBorder = XLBorderStyleValues.Thin;
            cell.Style.Border.TopBorder = XLBorderStyleValues.Thin;
            cell.Style.Border.RightBorder = XLBorderStyleValues.Thin;
            cell.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
        }

        private static void SetCellValue(IXLCell cell, object value)
        {
            if (value != null)
            {
                cell.SetValue(XLCellValue.FromObject(value));
            }
            cell.Style.Border.LeftBorder = XLBorderStyleValues.Thin;
            cell.Style.Border.TopBorder = XLBorderStyleValues.Thin;
            cell.Style.Border.RightBorder = XLBorderStyleValues.Thin;
            cell.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
        }
    }
}
