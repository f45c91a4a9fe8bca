/*
 * Reads the rows of one worksheet and creates or updates items of the selected type in the folder,
 * writing a status into each row. The macro row tells ExcelImportManager which attribute each
 * column maps to. Existing items are indexed by primary key, and each later row either edits the
 * matching item or creates a new one. Each row is applied on its own, so a failing row is marked
 * with its error and the loop continues. The workbook is saved in place with the statuses; on any
 * abort, pending edits are cleared and the statuses are still saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using ClosedXML.Excel;
using Valvofen.Client.Base.Args;
using Valvofen.Client.Base.Loaders;
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.Base.Managers;
using Valvofen.Client.ImportReferenceBooks.Properties;
using Valvofen.Client.Base.Extensions;

namespace Valvofen.Client.ImportReferenceBooks.Services
{
    public class ImportReferenceBooksService
    {
        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly ISearchService _searchService;
        private readonly IAttributeFormatParser _attributeFormatParser;
        private readonly ITransitionManager _transitionManager;
        private readonly IDataObject _selectedReferenceBookFolder;
        private readonly IType _selectedType;
        private readonly string _filePath;
        private readonly string _selectedWorksheet;
        private readonly int _rowNumberWithMacros;

        public ImportReferenceBooksService(
            IObjectsRepository repository,
            IObjectModifier modifier,
            ISearchService search,
            IAttributeFormatParser attributeFormatParser,
            ITransitionManager transitionManager,
            IDataObject selectedReferenceBookFolder,
            IType selectedType,
            string filePath,
            string selectedWorksheet,
            int rowNumberWithMacros)
        {
            _repository = repository;
            _modifier = modifier;
            _searchService = search;
            _attributeFormatParser = attributeFormatParser;
            _transitionManager = transitionManager;
            _selectedReferenceBookFolder = selectedReferenceBookFolder;
            _selectedType = selectedType;
            _filePath = filePath;
            _selectedWorksheet = selectedWorksheet;
            _rowNumberWithMacros = rowNumberWithMacros;
        }

        public async Task ImportReferenceBooksAsync(CancellationToken token, IProgress<ProgressReportArgs> progress)
        {
            XLWorkbook xlWorkbook = null;

            try
            {
                progress.Report(new ProgressReportArgs { IsIndeterminate = true, Text = "Подготовка..." });

                var objectLoader = new DataObjectLoader(_repository);

                // The workbook stays open for the whole run because statuses are written into it.
                // It is declared outside the try so the rollback path can save and dispose it.
                xlWorkbook = new XLWorkbook(_filePath);
                var worksheet = xlWorkbook.Worksheet(_selectedWorksheet);
                var excelImportManager = new ExcelImportManager(_repository, _searchService, _attributeFormatParser, true);

                progress.Report(new ProgressReportArgs { Text = "Чтение макросов" });

                // Each column up to the last used one is offered as a possible macro from the
                // configured macro row.
                for (var numColumn = 1; numColumn <= worksheet.LastColumnUsed().ColumnNumber(); numColumn++)
                {
                    excelImportManager.AddMacro(worksheet, _rowNumberWithMacros, numColumn);
                }

                progress.Report(new ProgressReportArgs { Text = "Валидация макросов" });

                excelImportManager.MacrosValidation(true);

                token.ThrowIfCancellationRequested();

                progress.Report(new ProgressReportArgs { Text = "Получение существующих элементов справочника" });

                var documents = await objectLoader.Load(_selectedReferenceBookFolder.Children,
                    document => document.Type.Id == _selectedType.Id);

                token.ThrowIfCancellationRequested();

                progress.Report(new ProgressReportArgs { Text = "Формирование ключей для поиска документов" });

                IDictionary<object, IDataObject> documentByKey;
                try
                {
                    // ToDictionary throws ArgumentException when two items share a primary key,
                    // and ArgumentNullException, a subclass, on a null key. Either case stops the
                    // import before any edit is made.
                    documentByKey = documents.ToDictionary(document => excelImportManager.GetPrimaryKeyValue(document));
                }
                catch (ArgumentException)
                {
                    throw new MultipleObjectsWithOnePrimaryKeyException(_selectedReferenceBookFolder.DisplayName);
                }

                // Statuses go one column past the last used column so they don't overwrite mapped
                // data. For example, data in columns A to F puts statuses in G.
                int numColumnForStatus = worksheet.LastColumnUsed().ColumnNumber() + 1;
                int numRowWithValues = _rowNumberWithMacros + 1;

                // The bar runs from the first data row to one past the last, and each finished row
                // reports numRow + 1. With macros in row 2 and data up to row 10, it goes from 3
                // to 11.
                progress.Report(new ProgressReportArgs
                {
                    IsIndeterminate = false,
                    Minimum = numRowWithValues,
                    Maximum = worksheet.LastRowUsed().RowNumber() + 1,
                    Value = numRowWithValues
                });

                var attributeValueSetter = new AttributeValueSetterFromExcel(_repository, _attributeFormatParser, _transitionManager);

                for (var numRow = numRowWithValues; numRow <= worksheet.LastRowUsed().RowNumber(); numRow++)
                {
                    token.ThrowIfCancellationRequested();
                    progress.Report(new ProgressReportArgs { Text = $"Чтение значений атрибутов из строки {numRow}" });

                    var currentRow = worksheet.Row(numRow);
                    var statusCell = currentRow.Cell(numColumnForStatus);

                    try
                    {
                        var referenceBookValuesExcel = await excelImportManager
                            .ExtractDataFromExcelRow(currentRow, token, false);
                        token.ThrowIfCancellationRequested();

                        var docKey = excelImportManager
                            .GetPrimaryKeyValue(_selectedType.Name, referenceBookValuesExcel);
                        // Extracted values are grouped by type name, and the entry for the
                        // selected type holds the attributes to write.
                        var importObjectAttributes = referenceBookValuesExcel[_selectedType.Name];

                        // A null key, or a key not yet indexed, falls through to creating a new
                        // item.
                        if (docKey != null && documentByKey.TryGetValue(docKey, out var doc))
                        {
                            progress.Report(
                                new ProgressReportArgs { Text = "Обновление элемента справочника " + doc.DisplayName });

                            attributeValueSetter.UpdateObjectAttributes(
                                _modifier,
                                _modifier.Edit(doc),
                                importObjectAttributes,
                                token);

                            progress.Report(new ProgressReportArgs { Text = "Сохранение изменений" });
                            // Apply commits this row's item by itself. The continue skips the
                            // creation branch and the trailing progress report, which is already
                            // made just above.
                            _modifier.Apply();
                            statusCell.SetUpdatedRowStatus(Resources.ImportReferenceBooks_Status_Updated);
                            progress.Report(new ProgressReportArgs { Value = numRow + 1 });
                            continue;
                        }
                        progress.Report(new ProgressReportArgs { Text = "Создание нового элемента справочника" });
                        var newObjectBuild = _modifier.Create(_selectedReferenceBookFolder, _selectedType);
                        attributeValueSetter.AddPrefilledAttributes(importObjectAttributes, _selectedType);

                        attributeValueSetter.UpdateObjectAttributes(
                            _modifier,
                            newObjectBuild,
                            importObjectAttributes,
                            token);

                        progress.Report(new ProgressReportArgs { Text = "Сохранение изменений" });
                        _modifier.Apply();
                        statusCell.SetCreatedRowStatus(Resources.ImportReferenceBooks_Status_Created);

                        // When the row gave no key, the saved item is loaded back so its key can
                        // be derived from the stored object. Indexing the new item lets later rows
                        // with the same key update it instead of creating another one.
                        if (docKey == null)
                        {
                            doc = (await objectLoader.Load(newObjectBuild.DataObject.Id)).First();
                            docKey = excelImportManager.GetPrimaryKeyValue(doc);
                        }
                        documentByKey.Add(docKey, newObjectBuild.DataObject);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is rethrown so it reaches the outer handler and triggers
                        // the rollback, instead of being recorded as a row error.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Clearing drops the failing row's unapplied edits so they aren't
                        // committed by the next row's Apply.
                        _modifier.Clear();
                        statusCell.SetErrorRowStatus(ex.Message);
                    }
                    progress.Report(new ProgressReportArgs { Value = numRow + 1 });
                }

                progress.Report(new ProgressReportArgs { IsIndeterminate = true, Text = "Завершение" });
                xlWorkbook.Save();
                xlWorkbook.Dispose();
            }
            catch (Exception)
            {
                progress.Report(new ProgressReportArgs { Text = "Откат изменений" });
                // Cancellation and any failure outside the per-row handling arrive here. Rows
                // already applied stay committed, since only pending edits are cleared before the
                // exception is rethrown.
                SavingStatusesAndRollBackChanges(xlWorkbook);
                throw;
            }
        }

        /// <summary>
        /// Save failures are swallowed so the original exception is the one rethrown, and Dispose
        /// runs in finally either way. When the workbook was never opened, only the pending edits
        /// are cleared.
        /// </summary>
        private void SavingStatusesAndRollBackChanges(XLWorkbook xlWorkbook)
        {
            _modifier.Clear();

            if (xlWorkbook == null) return;

            /* в любом случае необходимо сохранить и закрыть ексель
             то если изменения прошли и не смогли сохраниться мы не сможем понять*/
            try
            {
                xlWorkbook.Save();
            }
            catch
            {
                //ignored
            }
            finally
            {
                xlWorkbook.Dispose();
            }
        }
    }
}
