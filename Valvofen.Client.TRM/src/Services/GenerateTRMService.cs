/*
 * Builds a transmittal package for a selected object. It gathers the documents linked to that
 * object, collects their files according to the model's flags, fills an Excel template with one
 * row per file, zips the collected files, and stores the xlsx and zip as File children of the
 * selected object. GenerateTRMAsync drives the whole run: it calls ValidateFiles for each ordinary
 * document to reject name clashes, and UpdateLinkFile to replace or create the two output files.
 * Output is first written to a per-instance temporary folder. Repository edits are queued on the
 * object modifier, applied once at the end and cleared if a step throws.
 */
using Ascon.Pilot.SDK;
using ClosedXML.Excel;
using Valvofen.Client.Base;
using Valvofen.Client.Base.Args;
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.Base.Extensions;
using Valvofen.Client.Base.Loaders;
using Valvofen.Client.Base.Managers;
using Valvofen.Client.Base.Utils;
using Valvofen.Client.TRM.Exceptions;
using Valvofen.Client.TRM.Models;
using Valvofen.Client.TRM.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Valvofen.Client.TRM.Services
{
    /// <summary>
    /// Сервис генерации TRM
    /// </summary>
    public class GenerateTRMService
    {
        /// <summary>
        /// Кодировка для сжатия файлов DefaultEncoding(7z) OemCodePageEncoding(WinRar)
        /// </summary>
        public static Encoding ArchiveEncoding { get; } = Encoding.GetEncoding(866);

        private const string PDF_EXTENSION = ".pdf";
        /// <summary>
        /// Reason string attached to each file snapshot created when an existing output file is
        /// replaced.
        /// </summary>
        private const string CREATE_FILE_SNAPSHOT_REASON = "GenerateTRM";

        /// <summary>
        /// Имя шаблона excel для генерации TRM
        /// </summary>
        public const string EXCEL_TEMPLATE_NAME = "Generate TRM Template";
        /// <summary>
        /// Строка в таблице excel с которой начинается заполнение таблицы шаблона
        /// </summary>
        public const int EXCEL_TABLE_START_ROW = 11;
        /// <summary>
        /// Row macros that are filled from the current file rather than from attributes; they are
        /// added to each row's value map and removed again after the row is written.
        /// </summary>
        private static readonly string _macroFileExtension = "$$FileExtension";
        private static readonly string _macroFileModified = "$$FileModified";
        /// <summary>
        /// Filled with the codes of the CRS objects related to a document, joined with "; ".
        /// </summary>
        private static readonly string _macroCRS = "$$CRS";
        /// <summary>
        /// Running row number across the whole table, starting at 1 and advancing once per written
        /// row.
        /// </summary>
        private static readonly string _macroCounter = "$$Counter";
        /// <summary>
        /// Reads the "code" attribute of a CRS object; a missing or null value yields an empty
        /// string, which still adds an empty segment to the joined $$CRS text.
        /// </summary>
        private static readonly Func<IDataObject, string> _selectorMacroCRS =
            crsDo => crsDo.Attributes.TryGetValue("code", out var crsName)
                     && crsName != null ? (string)crsName : string.Empty;

        /// <summary>
        /// Имя файла в документе из iws-а, который нужно игнорировать
        /// </summary>
        private const string FILE_PILOT_THUMBNAIL = "PilotThumbnail";

        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly IFileProvider _fileProvider;
        private readonly IDataObject _selectedTRM;
        private readonly ExcelTemplateManager _excelTemplateManager;
        private readonly GenerateTRMModel _model;
        private readonly string _projectTypeName;
        private readonly string _documentTypeName;
        /// <summary>
        /// The Guid makes the folder unique per instance, so two services never share a working
        /// folder; it is created only when the xlsx and zip are about to be written.
        /// </summary>
        private readonly string _tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        /// <summary>
        /// конструктор
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="fileProvider"></param>
        /// <param name="modifier"></param>
        /// <param name="searchService"></param>
        /// <param name="selectedTRM"></param>
        /// <param name="model"></param>
        public GenerateTRMService(
             IObjectsRepository repository,
             IFileProvider fileProvider,
             IObjectModifier modifier,
             ISearchService searchService,
             IDataObject selectedTRM,
             GenerateTRMModel model)
        {
            _repository = repository;
            _fileProvider = fileProvider;
            _modifier = modifier;
            _selectedTRM = selectedTRM;
            _model = model;
            // The search service is used only to let the template manager locate the Excel
            // template by name.
            _excelTemplateManager = new ExcelTemplateManager(searchService, _repository, _fileProvider);
            // Type names are read from module configuration once, at construction; later
            // configuration changes do not affect this instance.
            _projectTypeName = Valvofen.Client.Base.ModuleConf.ModuleConfChecker.Conf.ProjectTypeName;
            _documentTypeName = Valvofen.Client.Base.ModuleConf.ModuleConfChecker.Conf.DocumentTypeName;
        }

        /// <summary>
        /// Удаление временной папки
        /// </summary>
        ~GenerateTRMService()
        {
            // Runs on garbage collection, so it only matters when GenerateTRMAsync did not reach
            // its own cleanup, for example after cancellation or an exception; failures are logged
            // instead of thrown, since an exception escaping a finalizer would end the process.
            try
            {
                if (Directory.Exists(_tempFolder))
                {
                    Directory.Delete(_tempFolder, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex.Message, ex);
            }
        }

        /// <summary>
        /// Генерация TRM
        /// </summary>
        public async Task GenerateTRMAsync(CancellationToken token,
                                           IProgress<ProgressReportArgs> progress)
        {
            try
            {
                progress.Report(new ProgressReportArgs { Text = "Получение связанных с документом элементов" });
                // Only Link relations of the selected object decide which documents enter the
                // package; its other relation types are ignored here.
                var linkIds = _selectedTRM.Relations.Where(rw => rw.Type == ObjectRelationType.Link).Select(rs => rs.TargetId);
                var objectLoader = new DataObjectLoader(_repository);
                var linkObjects = await objectLoader.Load(linkIds);

                var dataList = new List<DataItem>();
                IDictionary<string, IDataObject> allFileNames = new Dictionary<string, IDataObject>();

                // Получение списка документов и связанных с ним файлов
                foreach (var linkDocument in linkObjects)
                {
                    token.ThrowIfCancellationRequested();

                    var typeName = linkDocument.Type.Name;
                    // Only CRS documents and the configured document type are processed; anything
                    // else that is linked gets no row and contributes no files.
                    if (!"valvofen_document_crs".Equals(typeName)
                        && !_documentTypeName.Equals(typeName))
                    {
                        continue;
                    }

                    var files = new List<IFile>();
                    var crsNames = new List<string>();

                    // ЦРС аррендно
                    if ("valvofen_document_crs".Equals(linkDocument.Type.Name))
                    {
                        //Получение файлов
                        var childObjs = await objectLoader.Load(linkDocument.Children, f => "File".Equals(f.Type.Name));
                        // CRS documents take files from each File-type child's Files collection,
                        // skip ValidateFiles and get no CRS names; their files still go into the
                        // zip, but their row is skipped when the table is written.
                        files.AddRange(childObjs.SelectMany(ccs => ccs.Files));
                    }
                    else
                        // Получение связанных файлов и проверка их на повторение в других документах
                    {
                        progress.Report(new ProgressReportArgs { Text = "Получение исходного файла документа" });
                        var relationIds = linkDocument.Relations.Select(rs => rs.TargetId);
                        // Only Alive or Frozen related objects are loaded, so relations pointing
                        // to objects in any other state drop out of the lookup below and
                        // contribute nothing.
                        var relations = await objectLoader.Load(relationIds, f =>
                                                                f.ObjectStateInfo.State == ObjectState.Alive
                                                                || f.ObjectStateInfo.State == ObjectState.Frozen);

                        token.ThrowIfCancellationRequested();
                        // Lookup by Id for the relation loops below; a relation whose target was
                        // filtered out above is simply not found.
                        var rObjectById = relations.ToDictionary(ks => ks.Id);
                        crsNames = relations.Where(w => "valvofen_document_crs".Equals(w.Type.Name))
                                            .Select(s => _selectorMacroCRS.Invoke(s)).ToList();

                        //Связать документ
                        if (_model.IsDocumentFiles)
                        {
                            var childObjs = await objectLoader.Load(linkDocument.Children, f => "File".Equals(f.Type.Name));

                            token.ThrowIfCancellationRequested();
                            // Takes the actual snapshot of every File child; with the PDF flag
                            // only names ending in .pdf in any letter case are kept, so "A.PDF"
                            // stays and "A.dwg" goes.
                            var tempFiles = childObjs.SelectMany(sm => sm.ActualFileSnapshot.Files);
                            if (_model.IsPdfDocumentFiles)
                            {
                                tempFiles = tempFiles.Where(w => w.Name.EndsWith(PDF_EXTENSION, StringComparison.OrdinalIgnoreCase));
                            }
                            files.AddRange(tempFiles);
                        }

                        // Связанные документы
                        if (_model.IsDocumentLinkFiles)
                        {
                            // Every relation except SourceFiles counts as a linked document here,
                            // so Link and other relation types are both included; source files are
                            // handled separately under their own flag.
                            foreach (var relation in linkDocument.Relations.Where(rw => rw.Type != ObjectRelationType.SourceFiles))
                            {
                                token.ThrowIfCancellationRequested();

                                if (rObjectById.TryGetValue(relation.TargetId, out var relObj))
                                {
                                    IEnumerable<IFile> relationFiles = relObj.ActualFileSnapshot.Files;
                                    if (_model.IsPdfDocumentLinkFiles)
                                    {
                                        relationFiles = relationFiles.Where(w => w.Name.EndsWith(PDF_EXTENSION, StringComparison.OrdinalIgnoreCase));
                                    }
                                    files.AddRange(relationFiles);
                                }
                            }
                        }

                        // Исходный файл
                        if (_model.IsDocumentSourceFile)
                        {
                            foreach (var relation in linkDocument.Relations.Where(rw => rw.Type == ObjectRelationType.SourceFiles))
                            {
                                token.ThrowIfCancellationRequested();

                                if (rObjectById.TryGetValue(relation.TargetId, out var relObj))
                                {
                                    files.AddRange(relObj.ActualFileSnapshot.Files);
                                }
                            }
                        }

                        // One document's files are checked together and against all documents
                        // processed before it; the shared allFileNames map is what makes a later
                        // document fail on a name already used.
                        files = ValidateFiles(allFileNames, linkDocument, files, token);
                    }

                    // Объединенные файлы
                    dataList.Add(new DataItem(linkDocument, files, crsNames));
                }

                // Получение шаблона excel для TRM
                progress.Report(new ProgressReportArgs { Text = "Получение данных шаблона" });
                var excelTemplate = await _excelTemplateManager.FindAndGetCopy(EXCEL_TEMPLATE_NAME);
                int tableStartRow = EXCEL_TABLE_START_ROW;
                // The template object's table_start_row attribute overrides the default of 11; it
                // must lie between 1 and the Excel row limit, otherwise the exception carries the
                // attribute's title from the type definition.
                if (excelTemplate.Template.Attributes.TryGetValue("table_start_row", out var tableStartRowObj))
                {
                    long val = (long)tableStartRowObj;
                    if (val < 1 || val > XLHelper.MaxRowNumber)
                    {
                        throw new ExcelRowNumberException(excelTemplate
                            .Template.Type.Attributes
                            .First(f => "table_start_row".Equals(f.Name))
                            .Title);
                    }
                    tableStartRow = (int)val;
                }

                token.ThrowIfCancellationRequested();

                // Подготовка к записи
                progress.Report(new ProgressReportArgs { Text = "Подготовка к записи xlsx файла" });
                // The TRM's code attribute names both output files, and a new Guid is used when it
                // is missing; invalid file-name characters are replaced before the paths are
                // built.
                if (!_selectedTRM.Attributes.TryGetValue("code", out var oTrmValue))
                {
                    oTrmValue = Guid.NewGuid().ToString();
                }

                Directory.CreateDirectory(_tempFolder);
                var zipFilePath = Path.Combine(_tempFolder, Util.ReplaceFileNameInvalidChars($"{oTrmValue}.zip"));
                var xlsxFilePath = Path.Combine(_tempFolder, Util.ReplaceFileNameInvalidChars($"{oTrmValue}.xlsx"));

                using (var workbook = new XLWorkbook(excelTemplate.Stream))
                {
                    var worksheet = workbook.Worksheet(1);

                    // The header macros are registered on this manager first, then cleared at
                    // ClearMacroList and replaced by the table-row macros read from the template
                    // row.
                    var exportManager = new ExcelExportManager(_repository, true);

                    // Добавляем макросы из шапки
                    for (var row = 1; row < tableStartRow - 1; row++)
                    {
                        // The header scan covers rows 1 to tableStartRow - 2: with a start row of
                        // 11, rows 1–9 are searched for macros and row 10, directly above the
                        // table, is left alone.
                        for (var col = 1; col <= worksheet.LastColumnUsed().ColumnNumber(); col++)
                        {
                            var macroValue = worksheet.Cell(row, col).GetString();
                            if (MacroManager.IsMacro(macroValue)) exportManager.AddMacro(macroValue);
                            token.ThrowIfCancellationRequested();
                        }
                    }

                    token.ThrowIfCancellationRequested();

                    progress.Report(new ProgressReportArgs { Text = "Получение значений атрибутов" });
                    //Проектный тип
                    var projectDataObject = (await objectLoader.Load(_selectedTRM.Context(), f => _projectTypeName.Equals(f.Type.Name))).First();
                    IDictionary<string, object> headMacroValues = await exportManager.CollectAttributeValues(projectDataObject, token);

                    // Общие атрибуты
                    headMacroValues.AddRange(await exportManager.CollectAttributeValues(_selectedTRM, token));

                    progress.Report(new ProgressReportArgs { Text = "Заполнение шапки" });
                    // Заполнение шапки
                    for (var row = 1; row < tableStartRow - 1; row++)
                    {
                        for (var col = 1; col <= worksheet.LastColumnUsed().ColumnNumber(); col++)
                        {
                            var cell = worksheet.Cell(row, col);
                            var cellValue = cell.GetString();
                            if (MacroManager.IsMacro(cellValue))
                            {
                                // A header macro with no collected value is blanked rather than
                                // left as macro text.
                                if (!headMacroValues.TryGetValue(cellValue, out var macroValue)) macroValue = string.Empty;
                                cell.SetValue(XLCellValue.FromObject(macroValue));
                            }
                            token.ThrowIfCancellationRequested();
                        }
                    }

                    exportManager.ClearMacroList();
                    var xlStyleByColumnIndex = new Dictionary<int, IXLStyle>();

                    progress.Report(new ProgressReportArgs { Text = "Чтение макросов" });
                    // Добавляем макросы, которые отрисованы в Excel шаблоне.
                    for (var col = 1; col <= worksheet.LastColumnUsed().ColumnNumber(); col++)
                    {
                        // Each cell of the template row at tableStartRow holds one column's macro;
                        // its style is remembered per column, so every written row copies the
                        // template row's formatting.
                        var cell = worksheet.Cell(tableStartRow, col);
                        exportManager.AddMacro(cell.GetString());
                        xlStyleByColumnIndex.Add(col, cell.Style);
                    }

                    // Запись
                    var progressValue = 1;
                    // counter numbers rows across all documents, while progressValue counts only
                    // non-CRS documents for the progress bar.
                    int counter = 1;
                    progress.Report(new ProgressReportArgs { IsIndeterminate = false, Maximum = dataList.Count, Minimum = 0, Value = 0 });

                    foreach (var data in dataList)
                    {
                        progress.Report(new ProgressReportArgs { Text = $"Запись {progressValue}/{dataList.Count};" });

                        // Не добавлять ЦРС аррендно
                        if ("valvofen_document_crs".Equals(data.DataObject.Type.Name))
                        {
                            continue;
                        }

                        progress.Report(new ProgressReportArgs { Text = $"Запись {progressValue}/{dataList.Count}; Получение значений атрибутов..." });
                        IDictionary<string, object> attributeValues = await exportManager.CollectAttributeValues(data.DataObject, token);
                        // All CRS codes of a document share one $$CRS value; for example, codes
                        // "A1" and "B2" become "A1; B2".
                        attributeValues.Add(_macroCRS, string.Join("; ", data.CrsNames));

                        // Макрос с информацией о файле
                        var files = data.Files;
                        // A document without files still gets one row: the null placeholder writes
                        // its attributes and counter, and the file macros stay unset, so their
                        // cells come out empty.
                        if (files.Count == 0) files = new List<IFile> { null };
                        foreach (var file in files)
                        {
                            // Counter example: a document with three files gets rows 1, 2 and 3,
                            // and a following document with no files gets row 4.
                            attributeValues.Add(_macroCounter, counter++);

                            token.ThrowIfCancellationRequested();
                            if (file != null)
                            {
                                attributeValues.Add(Constants.MacroFileName, file.Name);
                                attributeValues.Add(_macroFileExtension, Path.GetExtension(file.Name));
                                // The modification time is converted to the local time zone before
                                // it is written.
                                attributeValues.Add(_macroFileModified, TimeZoneInfo.ConvertTime(file.Modified, TimeZoneInfo.Local));
                            }

                            // tableStartRow is advanced after each row, so the first data row
                            // overwrites the template macro row itself and later rows follow
                            // directly below it.
                            var row = worksheet.Row(tableStartRow++);
                            var col = 1;
                            foreach (var mi in exportManager.MacroManager.MacrosInOrder)
                            {
                                token.ThrowIfCancellationRequested();
                                progress.Report(new ProgressReportArgs { Text = $"Запись {progressValue}/{dataList.Count}; Макрос: {mi.Macro}" });
                                // Columns follow the macro order starting at column 1; a macro
                                // without a value becomes an empty cell, and the style saved for
                                // the same column is applied after the value is set.
                                if (!attributeValues.TryGetValue(mi.Macro, out var value)) value = string.Empty;
                                row.Cell(col)
                                   .SetValue(XLCellValue.FromObject(value))
                                   .Style = xlStyleByColumnIndex[col];
                                col++;
                            }

                            // Removing the per-file keys lets the next file add them again, and
                            // keeps a file-less placeholder row from inheriting the previous
                            // file's name, extension or date.
                            attributeValues.Remove(_macroCounter);
                            attributeValues.Remove(Constants.MacroFileName);
                            attributeValues.Remove(_macroFileExtension);
                            attributeValues.Remove(_macroFileModified);
                        }

                        progress.Report(new ProgressReportArgs { Value = progressValue++ });
                    }

                    progress.Report(new ProgressReportArgs { IsIndeterminate = true, Text = "Сохранение xlsx файла" });
                    workbook.SaveAs(xlsxFilePath);
                }

                progress.Report(new ProgressReportArgs { Text = "Подготовка к записи zip файла" });

                // Архив
                using (var zipFile = new ZipArchive(new FileStream(zipFilePath, FileMode.Create, FileAccess.Write), ZipArchiveMode.Create, false, ArchiveEncoding))
                {
                    // The archive takes the files of every data item, including CRS documents
                    // whose rows were skipped in the table; entries are named by file name only,
                    // with no folders, using ArchiveEncoding for entry names.
                    foreach (var file in dataList.SelectMany(data => data.Files))
                    {
                        token.ThrowIfCancellationRequested();
                        progress.Report(new ProgressReportArgs { Text = $"Сжатие: " + file.Name });

                        // Создание архива
                        var entry = zipFile.CreateEntry(file.Name, CompressionLevel.Optimal);

                        using (var fileStream = _fileProvider.OpenRead(file))
                        using (var entryStream = entry.Open())
                        {
                            // The stream is rewound before copying, so the whole file is archived
                            // even if the provider returns it at a non-zero position.
                            fileStream.Seek(0, SeekOrigin.Begin);
                            await fileStream.CopyToAsync(entryStream);
                        }
                    }
                }
                //Установить данные в документы
                var trmObjects = await objectLoader.Load(_selectedTRM.Children, f => "File".Equals(f.Type.Name));
                // Existing File children of the TRM are matched as earlier outputs by the
                // extension of their first actual file; the test is case-sensitive, and if several
                // match, the last one found wins.
                IDataObject zipDataObject = null;
                IDataObject xlsxDataObject = null;
                foreach (var file in trmObjects)
                {
                    token.ThrowIfCancellationRequested();
                    var actualFile = file.ActualFileSnapshot.Files.FirstOrDefault();

                    if (actualFile != null && actualFile.Name.EndsWith(".zip"))
                    {
                        progress.Report(new ProgressReportArgs { Text = "Установка документа содержащего zip файл" });
                        zipDataObject = file;
                    }
                    else if (actualFile != null && actualFile.Name.EndsWith(".xlsx"))
                    {
                        progress.Report(new ProgressReportArgs { Text = "Установка документа содержащего xlsx файл" });
                        xlsxDataObject = file;
                    }
                }

                token.ThrowIfCancellationRequested();
                progress.Report(new ProgressReportArgs { Text = "Обновление xlsx файла" });
                // A null object makes UpdateLinkFile create a new File child instead of a new
                // snapshot.
                UpdateLinkFile(xlsxDataObject, xlsxFilePath);

                token.ThrowIfCancellationRequested();
                progress.Report(new ProgressReportArgs { Text = "Обновление zip файла" });
                UpdateLinkFile(zipDataObject, zipFilePath);

                progress.Report(new ProgressReportArgs { Text = "Сохранение изменений" });
                // Queued edits and creations take effect only here; an exception before or during
                // Apply reaches the catch, which clears them.
                _modifier.Apply();

                // Removing the folder here leaves nothing for the finalizer to do after a
                // successful run.
                if (Directory.Exists(_tempFolder))
                {
                    progress.Report(new ProgressReportArgs { Text = "Удаление временной папки: " + _tempFolder });
                    Directory.Delete(_tempFolder, true);
                }
            }
            catch (Exception)
            {
                progress.Report(new ProgressReportArgs { Text = "Откат изменений" });
                // Clear discards everything queued on the modifier, and the exception is rethrown
                // unchanged to the caller.
                _modifier.Clear();
                throw;
            }
        }

        /// <summary>
        /// Filters one document's files and keeps their names unique. Files named PilotThumbnail
        /// are dropped. A name repeated within the document with the same Md5 is kept once, but
        /// with a different Md5 it throws. A name already claimed by another document in
        /// globalCheck throws, naming both documents. The result keeps the first file of each name,
        /// in input order.
        /// </summary>
        private static List<IFile> ValidateFiles(
            IDictionary<string, IDataObject> globalCheck,
            IDataObject document,
            IEnumerable<IFile> forValidate,
            CancellationToken token)
        {
            var validFiles = new List<IFile>();
            var localCheck = new Dictionary<string, string>();
            var localCheckAddFile = new HashSet<string>();

            foreach (var file in forValidate)
            {
                token.ThrowIfCancellationRequested();

                // Игнорировать PilotThumbnail файл
                if (FILE_PILOT_THUMBNAIL.Equals(file.Name)) continue;

                // Локальная проверка имен файлов с одинаковыми именами
                if (localCheck.TryGetValue(file.Name, out var fileMd5)
                    && !fileMd5.Equals(file.Md5))
                {
                    throw new ValvofenException(string.Format(
                                               Resources
                                                  .GenerateTRMService_Validate_LocalFileNameMatch,
                                               document.DisplayName,
                                               file.Name));
                }

                // Example: in document A, "plan.pdf" with hash h1 is stored first; a second
                // "plan.pdf" with h1 passes, while one with h2 throws the local error.
                localCheck[file.Name] = file.Md5;

                // Глобальная проверка имен файлов с одинаковыми именами
                if (globalCheck.TryGetValue(file.Name, out var dObj))
                {
                    // The same document may claim a name again; only a different Id raises the
                    // global error, so "plan.pdf" in A and then in B throws, naming A and B.
                    if (!dObj.Id.Equals(document.Id))
                    {
                        throw new ValvofenException(string.Format(
                                                   Resources
                                                      .GenerateTRMService_Validate_GlobalFileNameMatch,
                                                   dObj.DisplayName,
                                                   document.DisplayName,
                                                   file.Name));
                    }
                }

                // Ведение списка файлов
                globalCheck[file.Name] = document;
                // HashSet.Add returns false for a repeated name, so identical duplicates are added
                // to the result only once.
                if (localCheckAddFile.Add(file.Name)) validFiles.Add(file);
            }

            return validFiles;
        }

        /// <summary>
        /// Stores a generated file through the modifier. For an existing object, a new snapshot
        /// replaces its first actual file and keeps that file's name, so a changed TRM code does
        /// not rename an earlier output. Without an object, a new File child of the selected TRM is
        /// created and titled with the temporary file's name. All three timestamp arguments get the
        /// same UTC moment.
        /// </summary>
        private void UpdateLinkFile(IDataObject dataObject, string filePath)
        {
            var now = DateTime.UtcNow;
            if (dataObject != null)
            {
                var actualFile = dataObject.ActualFileSnapshot.Files.First();
                _modifier.Edit(dataObject)
                         .CreateFileSnapshot(CREATE_FILE_SNAPSHOT_REASON)
                         .AddOrReplaceFile(
                             actualFile.Name,
                             File.OpenRead(filePath),
                             actualFile,
                             now,
                             now,
                             now);
            }
            else
            {
                var fileName = Path.GetFileName(filePath);
                var fileType = _repository.GetType("File");
                _modifier.Create(_selectedTRM, fileType)
                         .SetAttribute("$Title", fileName)
                         .AddFile(
                             fileName,
                             File.OpenRead(filePath),
                             now,
                             now,
                             now);
            }
        }

        /// <summary>
        /// Pairs a processed document with its validated files and the CRS codes of its related CRS
        /// objects; both the table writer and the archive loop read from it.
        /// </summary>
        private struct DataItem
        {
            public IDataObject DataObject { get; }
            public IReadOnlyList<IFile> Files { get; }
            public IReadOnlyList<string> CrsNames { get; }

            public DataItem(IDataObject dataObject, IReadOnlyList<IFile> files, IReadOnlyList<string> crsNames)
            {
                DataObject = dataObject;
                Files = files;
                CrsNames = crsNames;
            }
        }
    }
}
