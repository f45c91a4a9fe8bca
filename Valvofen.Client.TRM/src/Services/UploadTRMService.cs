/*
 * Imports a TRM package back into the repository: it downloads the .xlsx and unpacks the .zip
 * attached as File children of the selected object into a per-instance temp folder. It reads the
 * template's macros to map sheet columns, then validates every table row and writes a status into
 * the column right after the last used one. Only when all rows pass does it update or create one
 * document per row, matched by primary key, attach the row's file, link each document to the
 * selected object and drop links no longer listed. All changes go through the shared _modifier and
 * are applied per row. Any exception clears pending changes, removes the temp folder unless
 * validation failed, and rethrows.
 */
using Ascon.Pilot.SDK;
using ClosedXML.Excel;
using Valvofen.Client.Base.Args;
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.Base.Extensions;
using Valvofen.Client.Base.Loaders;
using Valvofen.Client.Base.Managers;
using Valvofen.Client.Base.ModuleConf;
using Valvofen.Client.Base.Models;
using Valvofen.Client.Base.Utils;
using Valvofen.Client.TRM.Exceptions;
using Valvofen.Client.TRM.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Valvofen.Client.TRM.Services
{
    public class UploadTRMService
    {
        /// <summary>
        /// Key under which each validated row dictionary stores the document's primary-key value;
        /// the processing loop looks documents up by it.
        /// </summary>
        private const string PRIMARY_KEY = "~PrimaryKey";
        /// <summary>
        /// Reason text passed to CreateFileSnapshot when an existing file object gets new content.
        /// </summary>
        private const string CREATE_FILE_SNAPSHOT_REASON = "UploadTRMService";
        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly ISearchService _searchService;
        private readonly IFileProvider _fileProvider;
        private readonly IAttributeFormatParser _attributeFormatParser;
        private readonly ITransitionManager _transitionManager;
        private readonly ExcelTemplateManager _excelTemplateManager;
        /// <summary>
        /// The object whose File children are imported and whose links are rebuilt; it is never
        /// reassigned.
        /// </summary>
        private readonly IDataObject _selectedTRM;
        private readonly string _projectTypeName;
        private readonly string _documentTypeName;
        /// <summary>
        /// A unique folder under the system temp path for each service instance; the initializer
        /// runs once, so repeated uploads on one instance share it.
        /// </summary>
        private readonly string _tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public UploadTRMService(IObjectsRepository repository, IFileProvider fileProvider, IObjectModifier modifier,
            ISearchService searchService, IAttributeFormatParser attributeFormatParser,
            ITransitionManager transitionManager, IDataObject selectedTRM)
        {
            _repository = repository;
            _fileProvider = fileProvider;
            _selectedTRM = selectedTRM;
            _modifier = modifier;
            _searchService = searchService;
            _attributeFormatParser = attributeFormatParser;
            _transitionManager = transitionManager;
            // The template manager works with the same search, repository and file services as the
            // rest of the service.
            _excelTemplateManager = new ExcelTemplateManager(_searchService, _repository, _fileProvider);
            // Type names are read once from the module configuration here, so later configuration
            // changes do not reach this instance.
            _projectTypeName = ModuleConfChecker.Conf.ProjectTypeName;
            _documentTypeName = ModuleConfChecker.Conf.DocumentTypeName;
        }

        public async Task UploadTRMAsync(CancellationToken token, IProgress<ProgressReportArgs> progress)
        {
            try
            {
                progress.Report(new ProgressReportArgs { Text = "Получение связанных с документом элементов" });
                // Existing Link relations keyed by target id. Entries are removed as rows confirm
                // them, and whatever remains at the end is unlinked. ToDictionary throws if two
                // links share a target.
                var trmLinkByDocumentGuid = _selectedTRM.Relations
                    .Where(wr => wr.Type == ObjectRelationType.Link)
                    .ToDictionary(kr => kr.TargetId);
                // Documents already handled in this run, so a primary key repeated in several rows
                // is linked only once.
                var linkedDocumentIds = new HashSet<Guid>();

                Directory.CreateDirectory(_tempFolder);

                var objectLoader = new DataObjectLoader(_repository);
                // Only children of type File are loaded; the type check inside the loop repeats
                // this filter.
                var files = await objectLoader.Load(_selectedTRM.Children, f => "File".Equals(f.Type.Name));

                string xlsxFilePath = null;
                bool notExistsZip = true;
                foreach (var file in files)
                {
                    token.ThrowIfCancellationRequested();
                    if ("File".Equals(file.Type.Name))
                    {
                        // Only the first file of each object's current snapshot is inspected.
                        // Suffixes are matched case-sensitively, and when several .xlsx files
                        // exist the last one seen is used.
                        var fileProp = file.ActualFileSnapshot.Files.First();
                        if (fileProp.Name.EndsWith(".xlsx"))
                        {
                            progress.Report(new ProgressReportArgs { Text = "Скачивание xlsx файла" });
                            // The workbook keeps its original file name inside the temp folder.
                            xlsxFilePath = Path.Combine(_tempFolder, fileProp.Name);
                            using (var source = _fileProvider.OpenRead(fileProp))
                            using (var output = File.OpenWrite(xlsxFilePath))
                            {
                                // Rewinds the provider stream so the copy starts at the first
                                // byte.
                                source.Seek(0, SeekOrigin.Begin);
                                await source.CopyToAsync(output);
                            }
                        }
                        else if (fileProp.Name.EndsWith(".zip"))
                        {
                            progress.Report(new ProgressReportArgs { Text = "Распаковка zip файла" });
                            notExistsZip = false;
                            // Entry names are decoded with GenerateTRMService.ArchiveEncoding.
                            // Passing leaveOpen false makes the archive dispose the provider
                            // stream.
                            using (var zipArchive = new ZipArchive(_fileProvider.OpenRead(fileProp),
                                ZipArchiveMode.Read, false,
                                GenerateTRMService.ArchiveEncoding))
                            {
                                foreach (var zipArchiveEntry in zipArchive.Entries)
                                {
                                    token.ThrowIfCancellationRequested();
                                    progress.Report(new ProgressReportArgs
                                    {
                                        Text = $"Распаковка: {zipArchiveEntry.FullName}"
                                    });
                                    // Resolves the entry inside the temp folder and rejects any
                                    // entry whose full path would land outside it, for example
                                    // "..\x.pdf".
                                    var extractFileName = GetPathInsideTempFolder(zipArchiveEntry.FullName);
                                    if (extractFileName == null)
                                    {
                                        throw new InvalidDataException(
                                            $"Archive entry is outside of the extraction folder: {zipArchiveEntry.FullName}");
                                    }

                                    Directory.CreateDirectory(Path.GetDirectoryName(extractFileName));
                                    // Entries with an empty Name are directory entries, so only
                                    // their folder is created; existing files are overwritten.
                                    if (zipArchiveEntry.Name.Length > 0) zipArchiveEntry.ExtractToFile(extractFileName, true);
                                }
                            }
                        }
                    }
                }

                // validation and processing
                progress.Report(new ProgressReportArgs { Text = "Проверка данных" });
                // Both attachments are required. The xlsx check runs first, so a package missing
                // both reports xlsx.
                if (string.IsNullOrEmpty(xlsxFilePath))
                {
                    throw new FileIsMissingFromTRMException("xlsx");
                }

                if (notExistsZip)
                {
                    throw new FileIsMissingFromTRMException("zip");
                }

                var isValidated = true;
                var rows = new List<IDictionary<string, ExcelImportValue>>();
                var excelImportManager =
                    new ExcelImportManager(_repository, _searchService, _attributeFormatParser, true);

                int lastRowUsedNumber;

                using (var xlWorkbook = new XLWorkbook(xlsxFilePath))
                {
                    var xlWorksheet = xlWorkbook.Worksheets.First();

                    // Item1 is the row where the data table starts, and Item2 holds the header
                    // values read above it.
                    var templateResult = await TemplateProcessing(excelImportManager, xlWorksheet, token, progress);
                    if (templateResult.Item2.Count > 0)
                    {
                        progress.Report(new ProgressReportArgs { Text = "Обновление атрибутов TRM" });
                        // Header values become attribute edits on the selected object, with
                        // reserved macro names skipped. They stay pending until a later Apply, or
                        // are dropped by Clear in the catch.
                        var trmBuilder = _modifier.Edit(_selectedTRM);
                        foreach (var item in templateResult.Item2)
                        {
                            if (!MacroManager.IsReservedAttribute(item.Key))
                            {
                                trmBuilder.SetAttributeAsObject(item.Key, item.Value.Value);
                            }
                        }
                    }

                    progress.Report(new ProgressReportArgs { Text = "Валидация xlsx файла" });
                    // The status goes one column past the last used column, computed before any
                    // status is written. For example, data in A to F puts statuses in G.
                    var statusColumnNumber = xlWorksheet.LastColumnUsed().ColumnNumber() + 1;
                    // The file-name macro's order index is shifted by one to address the cell with
                    // ClosedXML's one-based column numbers.
                    var relativePathIndex = excelImportManager.GetMacroOrderIndex(Constants.MacroFileName) + 1;
                    lastRowUsedNumber = xlWorksheet.LastRowUsed().RowNumber();

                    // Validation starts at the template's table start row itself and runs to the
                    // last used row of the uploaded sheet.
                    for (var numRow = templateResult.Item1; numRow <= lastRowUsedNumber; numRow++)
                    {
                        token.ThrowIfCancellationRequested();

                        progress.Report(new ProgressReportArgs
                        {
                            Text = $"Валидация строки {numRow}"
                        });

                        var xlRow = xlWorksheet.Row(numRow);
                        var statusCell = xlRow.Cell(statusColumnNumber);

                        // Each row is checked on its own. A failure marks the whole upload invalid
                        // and writes the message to that row's status cell, but the loop continues
                        // so every bad row is reported.
                        try
                        {
                            var values = await excelImportManager.ExtractDataFromExcelRow(xlRow, token, false);
                            var relativePath = xlRow.Cell(relativePathIndex).GetString();

                            // A blank path, a path resolving outside the temp folder and a missing
                            // file all produce the same file-not-found status.
                            if (string.IsNullOrWhiteSpace(relativePath))
                            {
                                throw new Exception(Resources.UploadTRM_Status_FileNotFound);
                            }

                            var fullName = GetPathInsideTempFolder(relativePath);
                            if (fullName == null)
                            {
                                throw new Exception(Resources.UploadTRM_Status_FileNotFound);
                            }

                            var fileInfo = new FileInfo(fullName);

                            if (!fileInfo.Exists)
                            {
                                throw new Exception(Resources.UploadTRM_Status_FileNotFound);
                            }

                            // An existing but empty file is reported separately, with its name.
                            if (fileInfo.Length <= 0)
                            {
                                throw new MissingFileBodyException(fileInfo.Name);
                            }

                            // The row dictionary combines the document-type attribute values, the
                            // resolved full path under the file macro key, and the primary key
                            // under PRIMARY_KEY.
                            var documentPk = excelImportManager.GetPrimaryKeyValue(_documentTypeName, values);
                            var row = new Dictionary<string, ExcelImportValue>();
                            row.AddRange(values[_documentTypeName]);
                            row.Add(Constants.MacroFileName, fullName);
                            row.Add(PRIMARY_KEY, new ExcelImportValue(documentPk));
                            rows.Add(row);

                            statusCell.SetCreatedRowStatus("Validated!");
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation is rethrown instead of being recorded as a row error.
                            throw;
                        }
                        catch (Exception e)
                        {
                            isValidated = false;
                            statusCell.SetErrorRowStatus(e.Message);
                        }
                    }

                    progress.Report(new ProgressReportArgs { Text = "Сохранение статусов" });
                    // Saving writes the status column into the workbook in the temp folder, which
                    // is kept and opened when validation fails.
                    xlWorkbook.Save();
                }

                // Nothing is created or linked unless every row passed. The header edits queued
                // above are still pending at this point.
                if (isValidated)
                {
                    // Existing project documents keyed by primary key, so each row can tell an
                    // update from a creation.
                    var documentByPk = await GetProjectDocuments(objectLoader, excelImportManager, token, progress);

                    // processing
                    progress.Report(new ProgressReportArgs { Text = "Обработка данных" });
                    // The variable is reused as a one-based progress counter over the rows.
                    lastRowUsedNumber = 1;
                    // Row attributes are written with the transition manager turned off.
                    var attributeValueSetter =
                        new AttributeValueSetterFromExcel(_repository, _attributeFormatParser, _transitionManager)
                        { UseTransitionManager = false };
                    // Switches the progress display to a determinate bar running from 0 to the row
                    // count.
                    progress.Report(new ProgressReportArgs
                    { IsIndeterminate = false, Maximum = rows.Count, Minimum = 0, Value = 0 });
                    foreach (var values in rows)
                    {
                        token.ThrowIfCancellationRequested();
                        progress.Report(new ProgressReportArgs { Text = $"Обработка {lastRowUsedNumber}/{rows.Count}" });

                        // scenario 1
                        if (documentByPk.TryGetValue(values[PRIMARY_KEY].Value, out var document))
                        {
                            // Add returns false for a document already handled in this run, which
                            // skips linking. Otherwise Remove returns true when a link already
                            // existed, which keeps that link from deletion, and false when none
                            // existed, which creates one. For example, with existing links to A
                            // and B and rows for A and C, A is kept, C is linked and B is later
                            // unlinked.
                            if (linkedDocumentIds.Add(document.Id) && !trmLinkByDocumentGuid.Remove(document.Id))
                            {
                                CreateTRMLink(document.Id, progress);
                            }

                            await UpdateFile(token, objectLoader, document, (string)values[Constants.MacroFileName].Value);

                            progress.Report(new ProgressReportArgs { Text = "Сохранение изменений" });
                            // Changes are committed row by row, so an exception in a later row
                            // clears only that row's pending edits; earlier rows stay applied.
                            _modifier.Apply();
                        }
                        else
                        {
                            // scenario 2
                            progress.Report(new ProgressReportArgs { Text = "Создание нового документа" });
                            var type = _repository.GetType(_documentTypeName);
                            // New documents are created beside the selected object, under its
                            // parent.
                            var builder = _modifier.Create(_selectedTRM.ParentId, type);

                            attributeValueSetter.AddPrefilledAttributes(values, type);
                            attributeValueSetter.UpdateObjectAttributes(_modifier, builder, values, token);

                            // The builder already carries the new object's id, so it can be used
                            // for the file child and the link before Apply.
                            var documentId = builder.DataObject.Id;

                            CreateFile(documentId, (string)values[Constants.MacroFileName].Value);

                            token.ThrowIfCancellationRequested();
                            CreateTRMLink(documentId, progress);
                            linkedDocumentIds.Add(documentId);

                            progress.Report(new ProgressReportArgs { Text = "Сохранение изменений" });
                            _modifier.Apply();

                            // The created document is reloaded after Apply and registered under
                            // its key, so a later row with the same key updates it instead of
                            // creating a duplicate.
                            document = (await objectLoader.Load(documentId)).First();
                            documentByPk.Add(values[PRIMARY_KEY].Value, document);
                        }

                        progress.Report(new ProgressReportArgs { Value = lastRowUsedNumber });
                        lastRowUsedNumber++;
                    }

                    progress.Report(new ProgressReportArgs { Text = "Удаление лишних связей" });
                    // Links still left in the dictionary point to documents that no row referred
                    // to, so they are removed.
                    foreach (var trmLink in trmLinkByDocumentGuid.Values)
                    {
                        token.ThrowIfCancellationRequested();
                        _modifier.RemoveLink(_selectedTRM, trmLink);
                    }

                    progress.Report(new ProgressReportArgs { Text = "Сохранение изменений" });
                    _modifier.Apply();

                    // The temp folder is deleted only after the final Apply has succeeded.
                    if (Directory.Exists(_tempFolder))
                    {
                        token.ThrowIfCancellationRequested();
                        progress.Report(new ProgressReportArgs { Text = $"Удаление временной папки: {_tempFolder}" });
                        Directory.Delete(_tempFolder, true);
                    }
                }
                else
                {
                    // Opens the temp folder with the shell so the workbook with row statuses can
                    // be inspected, then fails the upload.
                    Process.Start(_tempFolder);
                    throw new InvalidXlsxFileException(_selectedTRM.DisplayName, xlsxFilePath);
                }
            }
            catch (Exception e)
            {
                progress.Report(new ProgressReportArgs { Text = "Откат изменений" });
                // Discards every change queued on the shared modifier since the last Apply.
                _modifier.Clear();
                try
                {
                    progress.Report(new ProgressReportArgs { Text = $"Удаление временной папки: {_tempFolder}" });
                    // The folder is kept after a validation failure because it holds the saved
                    // statuses. Cleanup errors are swallowed so that the original exception is the
                    // one rethrown.
                    if (Directory.Exists(_tempFolder) && !(e is InvalidXlsxFileException))
                    {
                        Directory.Delete(_tempFolder, true);
                    }
                }
                catch { /* ignored */ }

                throw;
            }
        }

        /// <summary>
        /// Loads the project's documents through ProjectUtil and builds the primary-key dictionary.
        /// The dictionary step gets CancellationToken.None, so once started it runs to the end.
        /// </summary>
        private async Task<IDictionary<object, IDataObject>> GetProjectDocuments(DataObjectLoader objectLoader,
            ExcelImportManager importManager, CancellationToken token, IProgress<ProgressReportArgs> progress)
        {
            progress.Report(new ProgressReportArgs { Text = "Получение документов проекта..." });
            var projectDocuments = await ProjectUtil.GetProjectDocuments(objectLoader, _repository, _searchService, _projectTypeName, _documentTypeName, _selectedTRM, token);

            progress.Report(new ProgressReportArgs { Text = "Формирование словаря документов проекта..." });
            return importManager.CreateDocumentDictionary(projectDocuments, CancellationToken.None);
        }

        /// <summary>
        /// Registers the template's macros on excelImportManager in two passes. The first pass
        /// registers header macros from the rows above the table start row and uses them to read
        /// header values from the uploaded sheet. After ClearAll, the second pass registers table
        /// macros from the start row itself. For example, table_start_row 5 makes rows 1 to 4 the
        /// header and row 5 the table.
        /// </summary>
        private async Task<Tuple<int, IDictionary<string, ExcelImportValue>>> TemplateProcessing(ExcelImportManager excelImportManager, IXLWorksheet trmWorksheet,
            CancellationToken token, IProgress<ProgressReportArgs> progress)
        {
            IDictionary<string, ExcelImportValue> result = new Dictionary<string, ExcelImportValue>();
            progress.Report(new ProgressReportArgs { Text = "Получение шаблона" });
            var templateFileInfo = await _excelTemplateManager.FindAndGet(GenerateTRMService.EXCEL_TEMPLATE_NAME);
            token.ThrowIfCancellationRequested();

            var tableStartRow = GenerateTRMService.EXCEL_TABLE_START_ROW;

            // The attribute must be a boxed long, or the cast throws. Values outside 1 to
            // MaxRowNumber raise ExcelRowNumberException with the attribute's title.
            if (templateFileInfo.Template.Attributes.TryGetValue("table_start_row", out var value))
            {
                var tableStartRowL = (long)value;
                if (tableStartRowL < 1 || tableStartRowL > XLHelper.MaxRowNumber)
                {
                    throw new ExcelRowNumberException(templateFileInfo.Template.Type.Attributes.First(f => "table_start_row".Equals(f.Name)).Title);
                }

                tableStartRow = (int)tableStartRowL;
            }

            using (var excelFileStream = templateFileInfo.Stream)
            {
                token.ThrowIfCancellationRequested();
                progress.Report(new ProgressReportArgs { Text = "Чтение шаблона" });
                using (var xlWorkbook = new XLWorkbook(excelFileStream))
                {
                    progress.Report(new ProgressReportArgs { Text = "Чтение макросов (шапка)" });
                    // Macros come from the template's first worksheet, scanned up to its last used
                    // column.
                    var xlWorksheet = xlWorkbook.Worksheet(1);
                    var lastColumnUseNumber = xlWorksheet.LastColumnUsed().ColumnNumber();
                    for (var i = 1; i < tableStartRow; i++)
                    {
                        for (var j = 1; j <= lastColumnUseNumber; j++)
                        {
                            token.ThrowIfCancellationRequested();
                            excelImportManager.AddMacro(xlWorksheet, i, j);
                        }
                    }

                    progress.Report(new ProgressReportArgs { Text = "Извлечение данных (шапка)" });
                    // Header values are read from the uploaded sheet, not the template, under a
                    // fixed key. If that key is absent, the result stays empty and no attributes
                    // are updated.
                    if ((await excelImportManager.ExtractDataFromExcelWorksheet(trmWorksheet, token, true))
                        .TryGetValue("valvofen_document_trm", out var values))
                    {
                        result = values;
                    }

                    progress.Report(new ProgressReportArgs { Text = "Чтение макросов (очистка)" });
                    // Clearing here keeps header macros out of the row mapping used for
                    // validation.
                    excelImportManager.ClearAll();

                    progress.Report(new ProgressReportArgs { Text = "Чтение макросов (таблица)" });
                    for (var j = 1; j <= lastColumnUseNumber; j++)
                    {
                        token.ThrowIfCancellationRequested();
                        excelImportManager.AddMacro(xlWorksheet, tableStartRow, j);
                    }
                }

                progress.Report(new ProgressReportArgs { Text = "Валидация макросов" });
                // Checks the registered table macros before any data row is read.
                excelImportManager.MacrosValidation(false);
            }

            return new Tuple<int, IDictionary<string, ExcelImportValue>>(tableStartRow, result);
        }

        /// <summary>
        /// Returns the absolute path of relativePath under the temp folder, or null if it resolves
        /// outside. The trailing separator makes a sibling folder such as "...\abcX" fail the
        /// prefix test against "...\abc\". A rooted relativePath replaces the base in Path.Combine,
        /// so it also fails unless it points inside. The comparison ignores case.
        /// </summary>
        private string GetPathInsideTempFolder(string relativePath)
        {
            var basePath = Path.GetFullPath(_tempFolder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            var fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }

        /// <summary>
        /// Creates one link between the selected object and the document; both relation halves
        /// share the same new id, so they describe a single link.
        /// </summary>
        private void CreateTRMLink(Guid documentId, IProgress<ProgressReportArgs> progress)
        {
            progress.Report(new ProgressReportArgs { Text = "Связывание документа с TRM" });
            var linkGuid = Guid.NewGuid();
            _modifier.CreateLink(
                new Relation
                {
                    Id = linkGuid,
                    Type = ObjectRelationType.Link,
                    TargetId = _selectedTRM.Id
                },
                new Relation
                {
                    Id = linkGuid,
                    Type = ObjectRelationType.Link,
                    TargetId = documentId
                });
        }

        /// <summary>
        /// Looks for the document's File child whose display name equals the file's name. If one is
        /// found, a new snapshot replaces its content; otherwise a new File child is created.
        /// Matching uses the bare name, so two rows with the same file name in different archive
        /// folders target the same child.
        /// </summary>
        private async Task UpdateFile(CancellationToken token, DataObjectLoader objectLoader, IDataObject document,
            string fullName)
        {
            var fileInfo = new FileInfo(fullName);
            var macroFileObject = (await objectLoader.Load(document.Children,
                f => "File".Equals(f.Type.Name) && fileInfo.Name.Equals(f.DisplayName))).FirstOrDefault();
            if (macroFileObject != null)
            {
                // The existing file's properties are passed so that the replacement targets that
                // file.
                var fileProps = macroFileObject.ActualFileSnapshot.Files.First();
                token.ThrowIfCancellationRequested();
                _modifier.Edit(macroFileObject)
                    .CreateFileSnapshot(CREATE_FILE_SNAPSHOT_REASON)
                    .AddOrReplaceFile(fileInfo.Name, fileInfo.OpenRead(), fileProps, fileInfo.CreationTimeUtc,
                        fileInfo.LastAccessTimeUtc, fileInfo.LastWriteTimeUtc);
            }
            else
            {
                token.ThrowIfCancellationRequested();
                CreateFile(document.Id, fileInfo);
            }
        }

        /// <summary>
        /// Overload for the full path stored in a row dictionary.
        /// </summary>
        private void CreateFile(Guid documentId, string filePath)
        {
            CreateFile(documentId, new FileInfo(filePath));
        }

        /// <summary>
        /// Creates a File child under documentId, titled with the file name, and adds the content
        /// with the file's creation, access and write times. The object exists in the repository
        /// only after the modifier applies.
        /// </summary>
        private void CreateFile(Guid documentId, FileInfo fileInfo)
        {
            var fileType = _repository.GetType("File");
            _modifier.Create(documentId, fileType)
                .SetAttribute("$Title", fileInfo.Name)
                .AddFile(fileInfo.Name, fileInfo.OpenRead(), fileInfo.CreationTimeUtc,
                    fileInfo.LastAccessTimeUtc, fileInfo.LastWriteTimeUtc);
        }
    }
}
