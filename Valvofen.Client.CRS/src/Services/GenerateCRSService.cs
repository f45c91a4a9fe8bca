/*
 * Builds an Excel report for the selected CRS object from a template workbook stored in the Pilot
 * repository, then attaches the result as a file child of that object. GenerateCRSAsync copies the
 * template and fills header macros above the table start row with the selected object's attribute
 * values. It then reads the macro row at the table start row to learn column order and styles. It
 * loads manually related documents of the configured type and gathers their "doc_issue" comments
 * tied to the current file snapshot, keeping those with text and a checked state, and writes one
 * row per comment. The saved stream replaces the xlsx in an existing child or goes into a new
 * "File" child, and any exception clears pending modifier changes and rethrows.
 */
using Ascon.Pilot.SDK;
using ClosedXML.Excel;
using Valvofen.Client.Base;
using Valvofen.Client.Base.Args;
using Valvofen.Client.Base.Extensions;
using Valvofen.Client.Base.Loaders;
using Valvofen.Client.Base.Managers;
using Valvofen.Client.Base.ModuleConf;
using Valvofen.Client.Base.Utils;
using Valvofen.Client.CRS.Exceptions;
using Valvofen.Client.CRS.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Valvofen.Client.CRS.Services {
    public class GenerateCRSService {
        /// <summary>
        /// Reason text for the new file snapshot created when an existing xlsx child is updated.
        /// </summary>
        private const string CREATE_FILE_SNAPSHOT_REASON = nameof(AppCommand.GenerateCRS);

        private readonly IObjectsRepository _objectsRepository;
        private readonly IObjectModifier _objectModifier;
        private readonly ISearchService _searchService;
        private readonly IDataObject _selectedCRS;

        private readonly ExcelTemplateManager _excelTemplateManager;
        /// <summary>
        /// Ids of the states whose comments go into the report; a comment whose state is missing
        /// from this set is skipped.
        /// </summary>
        private readonly HashSet<Guid> _docIssueStates;
        /// <summary>
        /// Fallback state for comments without a "state" attribute; such comments are kept only if
        /// this state's id is also in _docIssueStates.
        /// </summary>
        private readonly IUserState _defaultState;

        public GenerateCRSService(IObjectsRepository objectsRepository, IObjectModifier objectModifier, ISearchService searchService, IFileProvider fileProvider, IDataObject selectedCRS, UserStateObservableCollection docIssueStates) {
            _objectsRepository = objectsRepository;
            _objectModifier = objectModifier;
            _searchService = searchService;
            _selectedCRS = selectedCRS;
            // Built as a HashSet so the per-comment Contains check is a hash lookup; duplicate ids
            // collapse.
            _docIssueStates = new(docIssueStates.GetIdsOfCheckedStates());
            _defaultState = docIssueStates.GetFirstUserState();
            _excelTemplateManager = new(_searchService, _objectsRepository, fileProvider);
        }

        /// <summary>
        /// The template copy's stream is the working buffer: the workbook is loaded from it, saved
        /// back into it, then rewound and uploaded. Cancellation throws OperationCanceledException,
        /// which reaches the catch block below and rolls back pending changes.
        /// </summary>
        public async Task GenerateCRSAsync(CancellationToken token, IProgress<ProgressReportArgs> progress) {
            progress.Report(new() {Text = "Получение данных шаблона"});
            var template = await _excelTemplateManager.FindAndGetCopy(Constants.EXCEL_TEMPLATE_NAME);
            token.ThrowIfCancellationRequested();

            Stream stream = template.Stream;
            XLWorkbook? workbook = null;
            try {
                int rowNumber = Constants.EXCEL_TABLE_START_ROW;
                // A "table_start_row" attribute on the template overrides the default start row;
                // it is unboxed as long and must lie in 1..XLHelper.MaxRowNumber, otherwise the
                // exception carries the attribute's title from the template type.
                if (template.Template.Attributes.TryGetValue("table_start_row", out var nStart)) {
                    var start = (long)nStart;
                    if (start < 1 || start > XLHelper.MaxRowNumber) {
                        throw new ExcelRowNumberException(template.Template.Type.Attributes.First(f => "table_start_row".Equals(f.Name)).Title);
                    }
                    rowNumber = (int)start;
                }

                token.ThrowIfCancellationRequested();
                progress.Report(new() {Text = "Чтение макросов"});
                workbook = new XLWorkbook(stream);
                var wsheet = workbook.Worksheet(1);
                var manager = new ExcelExportManager(_objectsRepository, createUserStateManagerAsNeeded: true);
                // Header scan covers rows 1 to rowNumber - 2. With rowNumber 5, rows 1..3 are
                // scanned and row 4, just above the table, is never read. The column bound is
                // re-read on every pass.
                for (int r = 1; r < rowNumber - 1; r++) {
                    for (int c = 1; c <= wsheet.LastColumnUsed().ColumnNumber(); c++) {
                        string value = wsheet.Cell(r, c).GetString();
                        if (MacroManager.IsMacro(value)) manager.AddMacro(value);
                        token.ThrowIfCancellationRequested();
                    }
                }

                token.ThrowIfCancellationRequested();
                progress.Report(new() {Text = "Получение значений атрибутов"});
                var attributeValues = await manager.CollectAttributeValues(_selectedCRS, token);

                // The current date is added under the date macro so header cells can use it; it is
                // local time, unlike the UTC file dates below.
                attributeValues.Add(Constants.MacroCurrentDate, DateTime.Now);

                token.ThrowIfCancellationRequested();
                progress.Report(new() {Text = "Заполнение шапки"});
                for (int r = 1; r < rowNumber - 1; r++) {
                    for (int c = 1; c <= wsheet.LastColumnUsed().ColumnNumber(); c++) {
                        var cell = wsheet.Cell(r, c);
                        var text = cell.GetString();
                        if (MacroManager.IsMacro(text)) {
                            // A header macro with no collected value is replaced by an empty
                            // string, so no placeholder text is left in the output.
                            if (!attributeValues.TryGetValue(text, out var value)) value = string.Empty;
                            cell.SetValue(XLCellValue.FromObject(value));
                        }
                        token.ThrowIfCancellationRequested();
                    }
                }

                // After clearing, the manager holds only the table row's macros, so MacrosInOrder
                // maps to columns by position during writing.
                manager.ClearMacroList();
                var styles = new Dictionary<int, IXLStyle>();

                progress.Report(new() {Text = "Чтение макросов"});
                // Every cell of the macro row is registered, with no IsMacro check, and its style
                // is kept per column number for reuse on each written row.
                for (int col = 1; col <= wsheet.LastColumnUsed().ColumnNumber(); col++) {
                    var cell = wsheet.Cell(rowNumber, col);
                    manager.AddMacro(cell.GetString());
                    styles.Add(col, cell.Style);
                }

                token.ThrowIfCancellationRequested();
                progress.Report(new() {Text = "Получение документов"});
                // Only manual relations count, and the HashSet drops repeated targets.
                var objectIds = _selectedCRS.Relations.Where(w => w.Type == ObjectRelationType.Manual).Select(rs => rs.TargetId).ToHashSet();
                var docLoader = new DataObjectLoader(_objectsRepository);
                var documentTypeName = ModuleConfChecker.Conf.DocumentTypeName;
                var documents = await docLoader.Load(objectIds, filter: f => documentTypeName.Equals(f.Type.Name));

                var dataRows = new List<Dictionary<string, object>>();
                var commentType = _objectsRepository.GetType("doc_issue");
                foreach (var doc in documents) {
                    token.ThrowIfCancellationRequested();
                    progress.Report(new() { Text = "Получение значений атрибутов документа " + doc.DisplayName});
                    var currDocAttributesValues = await manager.CollectAttributeValues(doc, token);

                    progress.Report(new() { Text = "Получение комментариев с документа " + doc.DisplayName });
                    // The marker attribute name is "annotation" plus the ticks of the actual file
                    // snapshot's creation time, or of the document's creation time when there is
                    // no snapshot. Only comments whose integer attribute under that name equals 1
                    // match, which ties them to that version.
                    var key = "annotation" + (doc.ActualFileSnapshot?.Created ?? doc.Created).Ticks;
                    // The query limits results to doc_issue objects inside this document that are
                    // alive or frozen.
                    var query = _searchService.GetObjectQueryBuilder()
                        .InContext(doc.Id)
                        .Must(ObjectFields.TypeId.Be(commentType.Id))
                        .Must(ObjectFields.ObjectState.BeAnyOf(ObjectState.Alive, ObjectState.Frozen))
                        .Must(AttributeFields.Integer(key).Be(1));
                    var result = await new SearchResultLoader(_searchService).Search(query);
                    var documentComments = await docLoader.Load(result);
                    foreach (var comment in documentComments) {
                        token.ThrowIfCancellationRequested();
                        // Comments without text or with empty text produce no row; the value is
                        // cast to string.
                        if (!comment.Attributes.TryGetValue("text", out var text) || string.IsNullOrEmpty((string)text)) {
                            continue;
                        }
                        var state = _defaultState.Id;
                        if (comment.Attributes.TryGetValue("state", out var stateId)) {
                            state = (Guid)stateId;
                        }
                        if (!_docIssueStates.Contains(state)) {
                            continue;
                        }
                        var row = new Dictionary<string, object>();
                        // Each row holds the document's values first, then the comment's values.
                        row.AddRange(currDocAttributesValues);

                        progress.Report(new() {Text = $"Получение значений атрибутов комментария {doc.Id}"});
                        row.AddRange(await manager.CollectAttributeValues(comment, token));

                        // The counter is 1-based across all kept comments of all documents; the
                        // third kept comment gets 3. The "annotation" indexer throws if the
                        // attribute is missing, which triggers the rollback.
                        row.Add(Constants.MacroCounter, dataRows.Count + 1);
                        row.Add(Constants.MacroGraphics, comment.Attributes["annotation"]);
                        dataRows.Add(row);
                    }
                }

                // Progress becomes determinate, with Maximum equal to the number of rows to write.
                progress.Report(new() {
                    IsIndeterminate = false,
                    Text = "Подготовка к записи в xlsx",
                    Maximum = dataRows.Count,
                    Minimum = 0,
                    Value = 0,
                });
                var writeCounter = 1;
                foreach (var row in dataRows) {
                    progress.Report(new() { Text = $"Запись {writeCounter}/{dataRows.Count}" });
                    var c = 1;
                    // Macros fill columns from 1 in registration order. The first data row
                    // overwrites the macro row itself: with rowNumber 5 and three rows, rows 5, 6
                    // and 7 are written. With no rows, the macro row stays as it is.
                    foreach (var macroInfo in manager.MacroManager.MacrosInOrder) {
                        token.ThrowIfCancellationRequested();
                        progress.Report(new() {Text = $"Запись {writeCounter}/{dataRows.Count}; Макрос: {macroInfo.Macro}" });
                        if (!row.TryGetValue(macroInfo.Macro, out var value)) value = string.Empty;
                        wsheet.Cell(rowNumber, c).SetValue(XLCellValue.FromObject(value)).Style = styles[c];
                        ++c;
                    }
                    progress.Report(new() { Value = writeCounter });
                    ++rowNumber;
                    ++writeCounter;
                }

                progress.Report(new() {IsIndeterminate = true, Text = "Сохранение xlsx файла в память"});

                // Save writes the filled workbook back into the template stream.
                workbook.Save();
                workbook.Dispose();

                token.ThrowIfCancellationRequested();
                progress.Report(new() {Text = "Проверка наличия файла"});
                // An existing report is the first child of type "File" whose first file name ends
                // in ".xlsx".
                var xlsxFileObject = (await docLoader.Load(_selectedCRS.Children, filter: f => {
                    var fileSnapshot = f.ActualFileSnapshot!;
                    var file = fileSnapshot.Files.FirstOrDefault();
                    return "File".Equals(f.Type.Name) && file != null && file.Name.EndsWith(".xlsx");
                })).FirstOrDefault();

                var date = DateTime.UtcNow;
                // Rewinding is required because Save left the position at the end, and the upload
                // reads from the current position.
                stream.Seek(0, SeekOrigin.Begin);
                token.ThrowIfCancellationRequested();
                if (xlsxFileObject != null) {
                    progress.Report(new() {Text = "Обновление существуещего файла"});
                    var file = xlsxFileObject.ActualFileSnapshot!.Files.First();
                    // The existing object gets a new snapshot in which its file is replaced under
                    // the same name, with the same UTC time passed for all three date arguments.
                    _objectModifier.Edit(xlsxFileObject)
                        .CreateFileSnapshot(CREATE_FILE_SNAPSHOT_REASON)
                        .AddOrReplaceFile(file.Name, stream, file, date, date, date);
                }
                else {
                    progress.Report(new() {Text = "Создание файла"});
                    // The new file is named after the "code" attribute plus ".xlsx", with invalid
                    // file-name characters replaced, and the same name becomes its title.
                    var fileName = string.Format("{0}.xlsx", _selectedCRS.Attributes["code"]);
                    fileName = Util.ReplaceFileNameInvalidChars(fileName);
                    var type = _objectsRepository.GetType("File");
                    _objectModifier.Create(_selectedCRS, type)
                        .SetAttribute("$Title", fileName)
                        .AddFile(fileName, stream, date, date, date);
                }
                progress.Report(new() {Text = "Сохранение изменений"});
                // Commits the queued edit or creation; until this call the changes are only
                // pending in the modifier.
                _objectModifier.Apply();
            }
            catch (Exception) {
                progress.Report(new() {Text = "Откат изменений"});
                _objectModifier.Clear();
                try {
                    workbook?.Dispose();
                    stream?.Dispose();
                }
                catch { }
                throw;
            }
        }
    }
}
