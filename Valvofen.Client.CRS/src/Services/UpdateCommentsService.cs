/*
 * Updates the comments of a comment review sheet (CRS) from the Excel file attached to it, and
 * writes each row's outcome back into the workbook. The Excel file is copied to a temporary
 * folder. Macros and the first data row are read from a template, and each data row is matched to
 * a project document by its primary key. Then either a new "doc_issue" comment is created under
 * that document or an existing one is edited. Link bookkeeping during the loop decides which
 * CRS-to-document links are created or removed at the end. If any row fails, the saved workbook is
 * left in the temporary folder and an InvalidXlsxFileException is thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using ClosedXML.Excel;
using Valvofen.Client.Base.Args;
using Valvofen.Client.Base.Extensions;
using Valvofen.Client.Base.Loaders;
using Valvofen.Client.Base.Managers;
using Valvofen.Client.Base.ModuleConf;
using Valvofen.Client.Base.Utils;
using Valvofen.Client.CRS.Exceptions;
using Valvofen.Client.CRS.Models.Xml;
using Valvofen.Client.CRS.Properties;

namespace Valvofen.Client.CRS.Services
{
    public class UpdateCommentsService
    {
        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly ISearchService _searchService;
        private readonly IFileProvider _fileProvider;
        private readonly IAttributeFormatParser _attributeFormatParser;
        private readonly ITransitionManager _transitionManager;
        private readonly ExcelTemplateManager _excelTemplateManager;
        /// <summary>
        /// The CRS object: its children supply the Excel file, and its relations named
        /// LINK_CRS_TO_DOCUMENT are kept in step with the documents referenced by the rows.
        /// </summary>
        private readonly IDataObject _selectedCRS;
        private readonly string _documentTypeName;
        private readonly string _projectTypeName;
        /// <summary>
        /// Per-instance folder named by a fresh Guid, so concurrent runs do not overwrite each
        /// other's copy of the workbook.
        /// </summary>
        private readonly string _tempFolder;

        public UpdateCommentsService(IObjectsRepository repository, IObjectModifier modifier,
            ISearchService searchService, IFileProvider fileProvider, IAttributeFormatParser attributeFormatParser,
            ITransitionManager transitionManager, IDataObject selectedCRS)
        {
            _repository = repository;
            _modifier = modifier;
            _searchService = searchService;
            _fileProvider = fileProvider;
            _attributeFormatParser = attributeFormatParser;
            _transitionManager = transitionManager;
            _selectedCRS = selectedCRS;
            _excelTemplateManager = new ExcelTemplateManager(_searchService, _repository, fileProvider);
            _tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            _documentTypeName = ModuleConfChecker.Conf.DocumentTypeName;
            _projectTypeName = ModuleConfChecker.Conf.ProjectTypeName;
        }

        /// <summary>
        /// Runs the whole update; cancellation is checked between steps and rows, and a cancelled
        /// row discards its pending modifier changes before the exception propagates.
        /// </summary>
        public async Task UpdateCommentsAsync(CancellationToken token, IProgress<ProgressReportArgs> progress)
        {
            progress.Report(new ProgressReportArgs { Text = "Получение и подготовка xlsx файла" });
            var objectLoader = new DataObjectLoader(_repository);
            // First child whose type is "File" and whose first file has an Excel extension; First
            // throws if the CRS has no such child.
            var xlsxFileObject = (await objectLoader.Load(_selectedCRS.Children, f =>
                   "File".Equals(f.Type.Name) &&
                   (f.ActualFileSnapshot.Files.FirstOrDefault() is { } file) &&
                   Util.AvailableExcelExt.Contains(Path.GetExtension(file.Name)) //only Excel Extenstions
               )).First();
            var xlsxFile = xlsxFileObject.ActualFileSnapshot.Files.First();
            var xlsxFilePath = Path.Combine(_tempFolder, xlsxFile.Name);
            Directory.CreateDirectory(_tempFolder);
            using (var xlsxFileStream = _fileProvider.OpenRead(xlsxFile))
            using (var stream = File.Create(xlsxFilePath))
            {
                token.ThrowIfCancellationRequested();
                // Rewinds the provider stream so the whole file is copied even if it was read
                // before.
                xlsxFileStream.Seek(0, SeekOrigin.Begin);
                await xlsxFileStream.CopyToAsync(stream);
            }

            progress.Report(new ProgressReportArgs { Text = "Чтение xlsx файла" });
            // Cleared by any failed row; decides at the end between deleting the temporary folder
            // and throwing.
            var isValidated = true;
            var importManager = new ExcelImportManager(_repository, searchService: null,
                attributeFormatParser: null, createUserStateManagerAsNeeded: true);
            // Must run before rows are read: it registers the column macros in importManager and
            // returns the first data row, which defaults to EXCEL_TABLE_START_ROW.
            var tableStartRow = await GetMacroFromTemplate(importManager, token, progress);
            using (var xlWorkbook = new XLWorkbook(xlsxFilePath))
            {
                token.ThrowIfCancellationRequested();
                var worksheet = xlWorkbook.Worksheets.First();
                progress.Report(new ProgressReportArgs
                {
                    IsIndeterminate = false,
                    Maximum = worksheet.LastRowUsed().RowNumber() + 1,
                    Minimum = tableStartRow,
                    Value = tableStartRow
                });
                // Statuses go one column to the right of the last used column, e.g. data in A..H
                // puts each row's status in column I.
                var lastColumnUsed = worksheet.LastColumnUsed().ColumnNumber() + 1;
                var documentByPk = await GetProjectDocuments(objectLoader, importManager, progress);
                // Starts with every existing CRS-to-document link, keyed by document id; entries
                // still here after the loop belong to documents no row referenced and are removed.
                // ToDictionary throws if two links target the same document.
                var deleteLinks = _selectedCRS.Relations
                    .Where(rw => Constants.LINK_CRS_TO_DOCUMENT.Equals(rw.Name))
                    .ToDictionary(ks => ks.TargetId);
                // Documents whose link is confirmed for this run, whether it existed before or was
                // created by an earlier row.
                var noDeleteLinks = new HashSet<Guid>();
                var attributeValueSetter = new AttributeValueSetterFromExcel(_repository, _attributeFormatParser,
                    _transitionManager)
                {
                    UseTransitionManager = false
                };

                // Each row is one comment; a failure is written to that row's status cell and the
                // loop continues with the next row.
                for (var numRow = tableStartRow; numRow <= worksheet.LastRowUsed().RowNumber(); numRow++)
                {
                    token.ThrowIfCancellationRequested();
                    var xlRow = worksheet.Row(numRow);
                    var statusCell = xlRow.Cell(lastColumnUsed);
                    try
                    {
                        progress.Report(new ProgressReportArgs { Text = $"Обработка строки: {numRow}" });
                        var attributesValuesByType = await importManager.ExtractDataFromExcelRow(xlRow, token);
                        var documentPk = importManager.GetPrimaryKeyValue(_documentTypeName, attributesValuesByType);
                        // A row whose document key is not among the project documents gets the
                        // "document not found" status.
                        if (!documentByPk.TryGetValue(documentPk, out var document))
                        {
                            throw new Exception(Properties.Resources.UpdateComments_Status_DocumentNotFound);
                        }

                        // An existing link to a referenced document is moved from the removal set
                        // to the kept set.
                        if (deleteLinks.Remove(document.Id))
                        {
                            noDeleteLinks.Add(document.Id);
                        }

                        // The doc_issue primary key is the comment id, so the cast assumes that
                        // key is a Guid.
                        var commentId = (Guid)importManager.GetPrimaryKeyValue("doc_issue",
                            attributesValuesByType);
                        // Treating NonExistent as processed lets the load finish for an id not yet
                        // in the repository, and that state selects the create branch below.
                        var comments = await objectLoader.Load(
                            commentId,
                            filter: t => true,
                            isProcessed: p =>
                                (p.State == DataState.Loaded) || (p.State == DataState.NonExistent));
                        var comment = comments.First();
                        token.ThrowIfCancellationRequested();
                        if (!attributesValuesByType.TryGetValue("doc_issue",
                            out var docIssueValues))
                        {
                            throw new Exception(Properties.Resources.UpdateComments_Status_MissingValuesForCommentAttributes);
                        }

                        if (comment.State == DataState.NonExistent)
                        {
                            //создаем
                            var graphicsMacroOrderIndex = importManager.GetMacroOrderIndex(Constants.MacroGraphics);
                            var graphicsMacroValue = graphicsMacroOrderIndex != -1
                                ? xlRow.Cell(graphicsMacroOrderIndex + 1).GetString()
                                : null;
                            if (string.IsNullOrWhiteSpace(graphicsMacroValue))
                            {
                                throw new Exception(Resources.UpdateComments_Status_GraphicsMacroMissing);
                            }
                            await CreateComment(objectLoader, document, commentId, docIssueValues,
                                attributeValueSetter, graphicsMacroValue,
                                token);
                            token.ThrowIfCancellationRequested();
                            // Reloads the document so the cached object shows the remark folder
                            // and comment just created, and later rows for the same document use
                            // it.
                            var newDocuments = await objectLoader.Load(document.Id);
                            documentByPk[documentPk] = newDocuments.First();
                            if (!deleteLinks.Remove(document.Id) & noDeleteLinks.Add(document.Id))
                            {
                                CreateLink(document.Id);
                            }

                            statusCell.SetCreatedRowStatus(Resources.UpdateComments_Status_Created);
                        }
                        else
                        {
                            //редактируем
                            if (!"doc_issue".Equals(comment.Type.Name))
                            {
                                throw new Exception(Resources.UpdateComments_Status_IncorrectIssueType);
                            }

                            if (comment.ObjectStateInfo.State == ObjectState.DeletedPermanently ||
                                comment.ObjectStateInfo.State == ObjectState.InRecycleBin)
                            {
                                throw new Exception(Resources.UpdateComments_Status_IssueDeleted);
                            }

                            // The comment's parent (its remark folder) must be a direct child of
                            // the matched document, otherwise the row is rejected.
                            if (!document.Children.Any(p => p.Equals(comment.ParentId)))
                            {
                                throw new Exception(Properties.Resources.UpdateComments_Status_DocumentNotContainIssue);
                            }

                            attributeValueSetter.UpdateObjectAttributes(_modifier, _modifier.Edit(comment),
                                docIssueValues, token);
                            if (!deleteLinks.Remove(document.Id) & noDeleteLinks.Add(document.Id))
                            {
                                CreateLink(document.Id);
                            }

                            statusCell.SetUpdatedRowStatus(Properties.Resources.UpdateComments_Status_Updated);
                        }

                        // Applied per row, so each successful row is committed on its own and a
                        // failed row cannot leave partial changes behind.
                        _modifier.Apply();
                    }
                    catch (OperationCanceledException)
                    {
                        _modifier.Clear();
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Drops the builders queued for this row before the next row adds its own.
                        _modifier.Clear();
                        isValidated = false;
                        // The exception message, usually one of the localized status strings
                        // thrown above, becomes the row's status text.
                        statusCell.SetErrorRowStatus(ex.Message);
                    }

                    progress.Report(new ProgressReportArgs { Value = numRow + 1 });
                }

                progress.Report(new ProgressReportArgs { IsIndeterminate = true, Text = "Удаление лишних связей..." });
                // Removes links to documents that no row referenced; existing links are kept only
                // when a row names their document.
                foreach (var link in deleteLinks)
                {
                    _modifier.RemoveLink(_selectedCRS, link.Value);
                }

                if (deleteLinks.Count > 0)
                {
                    _modifier.Apply();
                }

                progress.Report(new ProgressReportArgs { Text = "Сохранение статусов..." });
                // Saves the status column into the temporary copy, not into the file stored on the
                // CRS.
                xlWorkbook.Save();
            }

            if (isValidated)
            {
                if (Directory.Exists(_tempFolder))
                {
                    progress.Report(new ProgressReportArgs { Text = "Удаление временной папки: " + _tempFolder });
                    Directory.Delete(_tempFolder, true);
                }

                return;
            }

            // On failure the temporary folder is kept and opened so the saved workbook with error
            // statuses can be examined, then the exception carries the file path.
            Process.Start(_tempFolder);
            throw new InvalidXlsxFileException(xlsxFilePath);
        }

        /// <summary>
        /// Queues a link between the CRS and the document; both relation ends share one generated
        /// Id, one end targeting the CRS and the other the document.
        /// </summary>
        private void CreateLink(Guid documentId)
        {
            var id = Guid.NewGuid();
            _modifier.CreateLink(new Relation
            {
                Id = id,
                TargetId = _selectedCRS.Id,
                Name = Constants.LINK_CRS_TO_DOCUMENT,
                Type = ObjectRelationType.Manual
            }, new Relation
            {
                Id = id,
                TargetId = documentId,
                Name = Constants.LINK_CRS_TO_DOCUMENT,
                Type = ObjectRelationType.Manual
            });
        }

        /// <summary>
        /// Queues creation of a comment with the given id in the document's most recently changed
        /// remark folder, creating that folder first if none exists. Nothing is applied here; the
        /// caller applies or clears the modifier.
        /// </summary>
        private async Task CreateComment(DataObjectLoader objectLoader, IDataObject document, Guid commentId,
            IDictionary<string, ExcelImportValue> docIssueValues, AttributeValueSetterFromExcel attributeValueSetter,
            string graphicsMacroValue, CancellationToken token)
        {
            var remarkFolders = await objectLoader.Load(document.Children,
                child => "doc_remarksFolder".Equals(child.Type.Name));
            IDataObject lastRemarkFolder = null;
            foreach (var folder in remarkFolders)
            {
                token.ThrowIfCancellationRequested();
                // Picks the folder with the greatest LastChange; on ties the first one loaded is
                // kept.
                if (lastRemarkFolder == null || lastRemarkFolder.LastChange() < folder.LastChange())
                {
                    lastRemarkFolder = folder;
                }
            }

            if (lastRemarkFolder == null)
            {
                // A new remark folder needs an .xps file in the document's current snapshot;
                // otherwise the row fails with the "unpublished" status.
                if (!document.ActualFileSnapshot.Files.Any(f =>
                    f.Name.EndsWith(".xps", StringComparison.InvariantCultureIgnoreCase)))
                {
                    throw new Exception(Resources.UpdateComments_Status_Unpublished);
                }

                var remarkFolderType = _repository.GetType("doc_remarksFolder");
                lastRemarkFolder = _modifier
                    .Create(document, remarkFolderType)
                    .SetAttribute("annotation_version",
                        document.ActualFileSnapshot.Created.ToLocalTime())
                    .DataObject;
            }

            token.ThrowIfCancellationRequested();
            // Only the first annotation in the graphics macro cell is used; it is re-stamped with
            // the snapshot's creation time and the new comment's id.
            var annotation = XpsAnnotationSerializers.Deserialize(graphicsMacroValue).First();
            annotation.Version = document.ActualFileSnapshot.Created;
            annotation.AnnotationId = commentId;
            // The attribute name carries the version's ticks, tying the comment to that particular
            // snapshot.
            var annotationAttrName = "annotation" + annotation.Version.Ticks;
            var issueType = _repository.GetType("doc_issue");
            var commentBuilder = _modifier
                .Create(commentId, lastRemarkFolder, issueType)
                .SetAttribute("annotation", XpsAnnotationSerializers.Serialize(annotation))
                .SetAttribute(annotationAttrName, 1L);
            // Prefilled attributes are added to the row's values before they are written to the
            // new object.
            attributeValueSetter.AddPrefilledAttributes(docIssueValues, issueType);
            attributeValueSetter.UpdateObjectAttributes(_modifier, commentBuilder, docIssueValues, token);
        }

        /// <summary>
        /// Loads the project's documents for the selected CRS and indexes them by primary key, so
        /// each row can find its document by key lookup.
        /// </summary>
        private async Task<IDictionary<object, IDataObject>> GetProjectDocuments(DataObjectLoader objectLoader,
            ExcelImportManager importManager, IProgress<ProgressReportArgs> progress)
        {
            progress.Report(new ProgressReportArgs { Text = "Получение документов проекта..." });
            var docs = await ProjectUtil.GetProjectDocuments(objectLoader, _repository, _searchService,
                _projectTypeName, _documentTypeName, _selectedCRS);
            progress.Report(new ProgressReportArgs { Text = "Формирование словаря документов проекта..." });
            return importManager.CreateDocumentDictionary(docs);
        }

        /// <summary>
        /// Returns the first data row and, as a side effect, registers one macro per template
        /// column in the import manager and then validates them.
        /// </summary>
        private async Task<int> GetMacroFromTemplate(ExcelImportManager excelImportManager, CancellationToken token,
            IProgress<ProgressReportArgs> progress)
        {
            progress.Report(new ProgressReportArgs { Text = "Получение шаблона" });
            var templateInfo = await _excelTemplateManager.FindAndGet(Constants.EXCEL_TEMPLATE_NAME);
            token.ThrowIfCancellationRequested();
            var tableStartRow = Constants.EXCEL_TABLE_START_ROW;
            // A "table_start_row" attribute on the template overrides the default start row, but
            // must lie within 1 and XLHelper.MaxRowNumber or the run fails with that attribute's
            // title.
            if (templateInfo.Template.Attributes.TryGetValue("table_start_row", out var value))
            {
                var startRowNumber = (long)value;
                if (startRowNumber < 1 || startRowNumber > XLHelper.MaxRowNumber)
                {
                    var title = templateInfo.Template.Type.Attributes.First(f =>
                        "table_start_row".Equals(f.Name)).Title;
                    throw new ExcelRowNumberException(title);
                }

                tableStartRow = (int)startRowNumber;
            }

            // The template stream is disposed when reading finishes.
            using (var stream = templateInfo.Stream)
            {
                token.ThrowIfCancellationRequested();
                progress.Report(new ProgressReportArgs { Text = "Чтение шаблона" });
                using (var templateWorkbook = new XLWorkbook(stream))
                {
                    progress.Report(new ProgressReportArgs { Text = "Чтение макросов" });
                    var templateWorkbookWorksheet = templateWorkbook.Worksheet(1);
                    // Each used column of the template's first sheet is passed to AddMacro
                    // together with the start row, from which the macro for that column is read.
                    for (var i = 1; i <= templateWorkbookWorksheet.LastColumnUsed().ColumnNumber(); i++)
                    {
                        token.ThrowIfCancellationRequested();
                        excelImportManager.AddMacro(templateWorkbookWorksheet, tableStartRow, i);
                    }
                }

                progress.Report(new ProgressReportArgs { Text = "Валидация макросов" });
                // Runs once after every column is registered, so a failed check stops the run
                // before any data row is processed.
                excelImportManager.MacrosValidation();
            }

            return tableStartRow;
        }
    }
}
