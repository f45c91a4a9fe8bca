/*
 * Exports every document of the configured type found under a selected project to an Excel
 * workbook, and copies the documents' attached files into folders next to that workbook.
 * MassDocumentDownloadAsync groups the chosen columns by object type, reads the project's own
 * attribute values once, then walks the object tree depth-first through GetLowerLevelDocuments.
 * That walk applies the per-type filters and turns each matching document into a row dictionary:
 * attribute values plus a parent id and a FilesMetadata stored under reserved keys. The rows are
 * sorted lazily by the columns marked for sorting and written below a header row and a macro row,
 * and WriteFiles copies each file group to disk and returns relative paths for the cell. Element
 * book and organisation unit titles are cached per instance and shared by all rows.
 */
using ClosedXML.Excel;
using Valvofen.Client.Base.Args;
using Valvofen.Client.Base.Loaders;
using Valvofen.Client.Base.Extensions;
using Valvofen.Client.MassUploadDownloadDocuments.Models.Attributes;
using Valvofen.Client.MassUploadDownloadDocuments.Models;
using Valvofen.Client.MassUploadDownloadDocuments.Enums;
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.Managers;
using Valvofen.Client.MassUploadDownloadDocuments.Services;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using System.Linq;
using System.IO;
using Valvofen.Client.Base.ModuleConf;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace Valvofen.Client.MassUploadDownloadDocuments.Services
{
    public class MassDocumentDownloadService
    {
        /// <summary>
        /// Reserved key in each row dictionary under which GetLowerLevelDocuments stores the
        /// document's FilesMetadata; the write loop reads it back with a direct indexer and an
        /// unboxing cast.
        /// </summary>
        private const string FILES_METADATA = "~~Files";
        /// <summary>
        /// Reserved key holding the document's ParentId, written as an extra column only when
        /// ReservedParentIdAttribute is set.
        /// </summary>
        private const string RESERVED_PARENT_ID_ATTRIBUTE = "~~ReservedParentIdAttribute";
        private readonly IDataObject _selectedProject;
        private readonly IObjectsRepository _repository;
        private readonly IFileProvider _fileProvider;
        private readonly FilterModel _filterModel;
        private readonly UserStateManager _userStateManager;
        /// <summary>
        /// Maps an element book entry id to its DisplayName so repeated references across many
        /// documents need one load only.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, string> _elementBookCache;
        /// <summary>
        /// Maps an organisation unit id to its Title, filled on first use by GetOrgUnitValue.
        /// </summary>
        private readonly ConcurrentDictionary<int, string> _orgUnitCache;
        private readonly string _documentTypeName;

        public MassDocumentDownloadService(FilterService filterService, IDataObject selectedProject, FilterModel filterModel)
        {
            _repository = filterService.ObjectsRepository;
            _fileProvider = filterService.FileProvider;
            _selectedProject = selectedProject;
            _filterModel = filterModel;
            _elementBookCache = new ConcurrentDictionary<Guid, string>();
            _orgUnitCache = new ConcurrentDictionary<int, string>();
            // Both caches and the user state manager live as long as this instance, so one
            // instance per export shares lookups across all rows.
            _userStateManager = new UserStateManager(_repository);
            _documentTypeName = ModuleConfChecker.Conf.DocumentTypeName;
        }

        public async Task MassDocumentDownloadAsync(CancellationToken token, IProgress<ProgressReportArgs> progress)
        {
            progress.Report(new ProgressReportArgs { IsIndeterminate = true, Text = "Подготовка (Построение необходимых словарей)" });

            var objectLoader = new DataObjectLoader(_repository);
            // Only columns whose type is the project's type or the document type are read later;
            // columns of other types still get header and macro cells but no values.
            var selectedAttributesByType = SelectedAttributesByType(token);

            var listToWriteInExcel = new List<IDictionary<string, object>>();

            IDictionary<string, object> attributesProject = new Dictionary<string, object>();

            if (selectedAttributesByType.TryGetValue(_selectedProject.Type.Name, out var settings))
            {
                // заполнение атрибутов проекта, это только нужно один раз, а дальше в методе GetLowerLevelDocuments будет копироваться подготовленный набор данных.
                attributesProject = await CollectAttributeValues(objectLoader, _selectedProject, settings, token);
            }

            // When no column belongs to the document type, settings becomes null and rows carry
            // only project values, the parent id and file metadata.
            selectedAttributesByType.TryGetValue(_documentTypeName, out settings);
            await GetLowerLevelDocuments(objectLoader, _selectedProject, listToWriteInExcel, attributesProject, settings, token);
            progress.Report(new ProgressReportArgs { Text = "Сортировка" });

            // The sort is lazy, so the comparisons run when the write loop enumerates sortList.
            var sortList = SortListToWriteInExcel(listToWriteInExcel, token);

            progress.Report(new ProgressReportArgs { Text = "Подготовка к выгрузке" });

            // The workbook is disposed when the method exits, including when cancellation throws.
            using var wb = new XLWorkbook();
            var sheet = wb.Worksheets.Add();
            int columnNumber = 1;
            int rowNumber = 1;

            progress.Report(new ProgressReportArgs { Text = "Заполнение шапки" });
            // Row 1 holds display headers and row 2 holds the macro for each column, in the same
            // column order as the data rows below.
            foreach (var item in _filterModel.Columns)
            {
                SetHeaderCellValue(sheet.Cell(rowNumber, columnNumber), item.AttributeDisplay);
                SetCellValue(sheet.Cell(rowNumber + 1, columnNumber), MacroManager.BuildMacro(item.Type, item.Attribute));
                columnNumber++;

                token.ThrowIfCancellationRequested();
            }

            if (_filterModel.ReservedParentIdAttribute)
            {
                // This column gets a macro cell but no header cell.
                SetCellValue(sheet.Cell(rowNumber + 1, columnNumber++), MacroManager.BuildMacro(_documentTypeName, "parent_id"));
            }

            if (_filterModel.IsFilesFromFilesTab)
            {
                SetHeaderCellValue(sheet.Cell(rowNumber, columnNumber), Properties.Resources.MassDocumentDownload_ExcelColumn_FilesTab);
                SetCellValue(sheet.Cell(rowNumber + 1, columnNumber), Constants.MacroFiles);
                columnNumber++;

                token.ThrowIfCancellationRequested();
            }

            if (_filterModel.IsSourceFile)
            {
                SetHeaderCellValue(sheet.Cell(rowNumber, columnNumber), Properties.Resources.MassDocumentDownload_ExcelColumn_SourceFiles);
                SetCellValue(sheet.Cell(rowNumber + 1, columnNumber), Constants.MacroSourceFile);
                columnNumber++;

                token.ThrowIfCancellationRequested();
            }

            // Unlike the other file columns, this one gets no macro cell and columnNumber is not
            // advanced, because it is the last column.
            if (_filterModel.IsFilesFromLinksTab)
            {
                SetHeaderCellValue(sheet.Cell(rowNumber, columnNumber), Properties.Resources.MassDocumentDownload_ExcelColumn_LinksTab);
                token.ThrowIfCancellationRequested();
            }

            // Maximum is the row count plus one because the range starts at 1.
            var currentProgress = new ProgressReportArgs
            {
                IsIndeterminate = false,
                Minimum = 1,
                Maximum = listToWriteInExcel.Count + 1,
                Value = 1
            };
            progress.Report(currentProgress);

            // rowNumber now points at the macro row; the increment inside the loop moves each
            // record one row below it.
            rowNumber++;
            foreach (var attributes in sortList)
            {
                // Post-increment builds the label and advances the row at once: on the first
                // record rowNumber is 2, so the text reads "1/N" and the record is written to row
                // 3.
                var statusText = $"Запись {rowNumber++ - 1}/{listToWriteInExcel.Count}";
                progress.Report(new ProgressReportArgs { Text = statusText });
                token.ThrowIfCancellationRequested();

                columnNumber = 1;
                foreach (var column in _filterModel.Columns)
                {
                    // A column missing from the dictionary yields null, which SetCellValue leaves
                    // as an empty but bordered cell.
                    attributes.TryGetValue(column.AttributeName, out var value);
                    SetCellValue(sheet.Cell(rowNumber, columnNumber++), value);

                    token.ThrowIfCancellationRequested();
                }

                if (_filterModel.ReservedParentIdAttribute)
                {
                    SetCellValue(sheet.Cell(rowNumber, columnNumber++), attributes[RESERVED_PARENT_ID_ATTRIBUTE]);
                }

                // Every row built by GetLowerLevelDocuments carries this key, so the cast always
                // finds a value.
                var metadata = (FilesMetadata)attributes[FILES_METADATA];
                if (_filterModel.IsFilesFromFilesTab)
                {
                    // Files are copied to disk while rows are written, so cancelling partway
                    // leaves already copied files behind, but no workbook.
                    SetCellValue(sheet.Cell(rowNumber, columnNumber++), WriteFiles(metadata.FilesTab, rowNumber, Properties.Resources.MassDocumentDownload_ExcelColumn_FilesTab, statusText, token, progress));
                    token.ThrowIfCancellationRequested();
                }

                if (_filterModel.IsSourceFile)
                {
                    SetCellValue(sheet.Cell(rowNumber, columnNumber++), WriteFiles(metadata.SourceFiles, rowNumber, Properties.Resources.MassDocumentDownload_ExcelColumn_SourceFiles, statusText, token, progress));
                    token.ThrowIfCancellationRequested();
                }

                if (_filterModel.IsFilesFromLinksTab)
                {
                    SetCellValue(sheet.Cell(rowNumber, columnNumber), WriteFiles(metadata.LinksTab, rowNumber, Properties.Resources.MassDocumentDownload_ExcelColumn_LinksTab, statusText, token, progress));
                    token.ThrowIfCancellationRequested();
                }

                // After record k this reports k+1, counted against the Maximum of Count+1.
                progress.Report(new ProgressReportArgs { Value = rowNumber - 1 });
            }

            progress.Report(new ProgressReportArgs { IsIndeterminate = true, Text = $"Сохранение Excel..." });
            token.ThrowIfCancellationRequested();

            // The workbook is saved only after every row and every file copy has completed.
            wb.SaveAs(_filterModel.XlsxFilePath);
        }

        /// <summary>
        /// Recurses depth-first from current and appends one row per object whose type name equals
        /// the document type. Recursion stops at such an object, so documents below another
        /// document are never visited. Filters run only on children, so the selected project itself
        /// is never filtered out; if it is of the document type, it alone becomes the single row.
        /// </summary>
        private async Task GetLowerLevelDocuments(
            DataObjectLoader objectLoader,
            IDataObject current,
            ICollection<IDictionary<string, object>> listToWriteInExcel,
            IDictionary<string, object> projectValues,
            ICollection<ExcelColumnSettingsModel> forSelectDocValue,
            CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            if (_documentTypeName.Equals(current.Type.Name))
            {
                IDictionary<string, object> values = new Dictionary<string, object>();
                // With no document-type columns the row starts empty, yet it still receives the
                // reserved keys and the project values.
                if (forSelectDocValue != null)
                {
                    values = await CollectAttributeValues(objectLoader, current, forSelectDocValue, token);
                }

                values.Add(RESERVED_PARENT_ID_ATTRIBUTE, current.ParentId);

                var metadata = await ExtractFiles(objectLoader, current, token);
                values.Add(FILES_METADATA, metadata);

                // The project values are added last. SelectedAttributesByType keeps each
                // AttributeName once, so these keys do not repeat the document's own.
                values.AddRange(projectValues);
                listToWriteInExcel.Add(values);

                return;
            }

            // Ignored types are dropped while loading, before the attribute filters run on the
            // remaining children.
            var children = await objectLoader.Load(current.Children, f => !TypeInfo.IgnoreTypes.Contains(f.Type.Name));
            foreach (var child in children)
            {
                token.ThrowIfCancellationRequested();
                if (ExecuteAllFilters(child, token))
                {
                    await GetLowerLevelDocuments(objectLoader, child, listToWriteInExcel, projectValues, forSelectDocValue, token);
                }
            }
        }

        /// <summary>
        /// Groups columns by their type name and keeps only the first column for each
        /// AttributeName, because row dictionaries are keyed by that name. For example, columns A
        /// of type P and A of type D yield only P → [A].
        /// </summary>
        private IReadOnlyDictionary<string, ICollection<ExcelColumnSettingsModel>> SelectedAttributesByType(CancellationToken token)
        {
            var result = new Dictionary<string, ICollection<ExcelColumnSettingsModel>>();
            var attributeNames = new HashSet<string>();
            foreach (var item in _filterModel.Columns)
            {
                token.ThrowIfCancellationRequested();

                if (attributeNames.Add(item.AttributeName))
                {
                    if (!result.TryGetValue(item.Type.Name, out var list))
                    {
                        list = new List<ExcelColumnSettingsModel>();
                        result.Add(item.Type.Name, list);
                    }
                    list.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// A type without filter entries passes everything; otherwise every filter of that type
        /// must accept the object, and the first rejection returns false without checking the rest.
        /// </summary>
        private bool ExecuteAllFilters(IDataObject dataObject, CancellationToken token)
        {
            if (!_filterModel.AttributesByType.TryGetValue(dataObject.Type.Name, out var attributeModels))
            {
                return true;
            }

            foreach (var attributeModel in attributeModels)
            {
                token.ThrowIfCancellationRequested();

                if (!attributeModel.BeFiltered(dataObject))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads each column's attribute by Attribute.Name but stores the result under the column's
        /// AttributeName. Reference-like types are turned into display text first. Values that are
        /// absent or resolve to null are left out, so the cell stays empty.
        /// </summary>
        private async Task<IDictionary<string, object>> CollectAttributeValues(DataObjectLoader objectLoader, IDataObject dataObject, IEnumerable<ExcelColumnSettingsModel> attributes, CancellationToken token)
        {
            var result = new Dictionary<string, object>();
            foreach (var attribute in attributes)
            {
                token.ThrowIfCancellationRequested();

                if (dataObject.Attributes.TryGetValue(attribute.Attribute.Name, out var attributeValue))
                {
                    if (attribute.Attribute.Type == AttributeType.ElementBook)
                    {
                        attributeValue = await GetElementBookValue(objectLoader, attributeValue, token);
                    }
                    else if (attribute.Attribute.Type == AttributeType.OrgUnit)
                    {
                        attributeValue = GetOrgUnitValue(attributeValue);
                    }
                    else if (attribute.Attribute.Type == AttributeType.UserState)
                    {
                        // The raw value is unboxed as a Guid; an unknown state gives a null Title,
                        // and the attribute is then skipped.
                        attributeValue = _userStateManager.GetById((Guid)attributeValue)?.Title;
                    }

                    if (attributeValue is not null)
                    {
                        result.Add(attribute.AttributeName, attributeValue);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The value is a string array of ids, each parsed with Guid.Parse. If any id is missing
        /// from the cache, all of them are loaded and cached. One id returns its name or null;
        /// several ids return the cached names joined by "; ", skipping ids that did not load. An
        /// empty array triggers no load, because All is true for empty input, and returns null.
        /// </summary>
        private async Task<string> GetElementBookValue(DataObjectLoader objectLoader, object attributeValue, CancellationToken token)
        {
            var rbiGuids = ((string[])attributeValue).Select(Guid.Parse).ToArray();
            if (!rbiGuids.All(g => _elementBookCache.ContainsKey(g)))
            {
                var result = await objectLoader.Load(rbiGuids);
                foreach (var rbi in result)
                {
                    if (!_elementBookCache.ContainsKey(rbi.Id))
                    {
                        _elementBookCache.TryAdd(rbi.Id, rbi.DisplayName);
                    }
                    token.ThrowIfCancellationRequested();
                }
            }

            if (rbiGuids.Length > 1)
            {
                var sb = new StringBuilder();
                foreach (var item in rbiGuids)
                {
                    if (_elementBookCache.TryGetValue(item, out var title))
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append("; ");
                        }
                        sb.Append(title);
                    }
                    token.ThrowIfCancellationRequested();
                }

                return sb.ToString();
            }

            // A length of zero also falls through to null here.
            return rbiGuids.Length == 1 && _elementBookCache.TryGetValue(rbiGuids[0], out var value) ? value : null;
        }

        /// <summary>
        /// Resolves each id through the cache or the repository and joins non-blank titles with ";
        /// ". Blank titles are cached too and simply skipped. An empty id array returns an empty
        /// string, which CollectAttributeValues still stores, because it is not null.
        /// </summary>
        private string GetOrgUnitValue(object attributeValue)
        {
            var orgIds = (int[])attributeValue;
            var sb = new StringBuilder();
            foreach (var id in orgIds)
            {
                if (!_orgUnitCache.TryGetValue(id, out var value))
                {
                    var orgUnit = _repository.GetOrganisationUnit(id);
                    value = orgUnit.Title;
                    // The cache key is the returned unit's Id rather than the requested id.
                    _orgUnitCache.TryAdd(orgUnit.Id, value);
                }

                if (!string.IsNullOrWhiteSpace(value))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("; ");
                    }
                    sb.Append(value);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Holds the three file groups of one document. A group whose option is off stays an empty
        /// list, and WriteFiles returns null for it.
        /// </summary>
        private struct FilesMetadata
        {
            public FilesMetadata(ICollection<IFile> sourceFiles, ICollection<IFile> filesTab, ICollection<IFile> linksTab)
            {
                SourceFiles = sourceFiles;
                FilesTab = filesTab;
                LinksTab = linksTab;
            }

            public ICollection<IFile> SourceFiles { get; }
            public ICollection<IFile> FilesTab { get; }
            public ICollection<IFile> LinksTab { get; }
        }

        /// <summary>
        /// Builds each enabled group from a different source and deduplicates it by Md5, keeping
        /// the first file with a given hash. Files with the same content but different names
        /// therefore appear once. Source files come from SourceFiles relations, files-tab entries
        /// from children of type "File", and links-tab entries from Link relation targets of type
        /// "File".
        /// </summary>
        private async Task<FilesMetadata> ExtractFiles(DataObjectLoader objectLoader, IDataObject document, CancellationToken token)
        {
            var sourceFiles = new List<IFile>();
            var filesTab = new List<IFile>();
            var linksTab = new List<IFile>();
            var equalityComparer = new IFileEqualityComparer();

            // Извлекаем файлы, созданные из документа (вкладка Источники для PDF файлов).
            //    Они имеет связь с документом на которую ссылается исходник (вложение).
            if (_filterModel.IsSourceFile)
            {
                IEnumerable<Guid> sourceIds = document.Relations
                    .Where(rw => rw.Type == ObjectRelationType.SourceFiles)
                    .Select(rs => rs.TargetId);
                token.ThrowIfCancellationRequested();
                var sourceObjects = await objectLoader.Load(sourceIds);
                token.ThrowIfCancellationRequested();
                sourceFiles = sourceObjects
                    .SelectMany(sfs => sfs.ActualFileSnapshot.Files)
                    .Distinct(equalityComparer)
                    .ToList();
                token.ThrowIfCancellationRequested();
            }

            // Извлекаем файлы явно добавленные и архив из вкладки Файлы.
            if (_filterModel.IsFilesFromFilesTab)
            {
                var filesTabRecords = await objectLoader.Load(document.Children, dataObject => "File".Equals(dataObject.Type.Name));
                token.ThrowIfCancellationRequested();

                IEnumerable<IFile> allFiles = filesTabRecords.SelectMany(fts => fts.ActualFileSnapshot.Files);
                if (_filterModel.IsFilesTabPdfOnly)
                {
                    // The PDF-only check looks at the file name extension, compared
                    // case-insensitively, not at the content.
                    allFiles = allFiles.Where(ftsw => ftsw.Name.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase));
                }
                filesTab = allFiles
                    .Distinct(equalityComparer)
                    .ToList();
                token.ThrowIfCancellationRequested();
            }

            // Извлекаем файлы со вкладки Связи (Ссылается на..).
            if (_filterModel.IsFilesFromLinksTab)
            {
                IEnumerable<Guid> linkIds = document.Relations
                    .Where(rw => rw.Type == ObjectRelationType.Link)
                    .Select(rs => rs.TargetId);
                var linkTabRecords = await objectLoader.Load(linkIds, dataObject => "File".Equals(dataObject.Type.Name));
                token.ThrowIfCancellationRequested();
                linksTab = linkTabRecords
                    .SelectMany(lts => lts.ActualFileSnapshot.Files)
                    .Distinct(equalityComparer)
                    .ToList();
                token.ThrowIfCancellationRequested();
            }

            return new FilesMetadata(sourceFiles, filesTab, linksTab);
        }

        /// <summary>
        /// Uses the columns that have a sort direction, ordered by SortNumber: the first one drives
        /// OrderBy or OrderByDescending, and each later one adds a ThenBy. LINQ ordering is stable,
        /// so ties keep collection order. With no sort columns the input is returned unchanged.
        /// </summary>
        private IEnumerable<IDictionary<string, object>> SortListToWriteInExcel(IEnumerable<IDictionary<string, object>> listToWriteInExcel, CancellationToken token)
        {
            var listOfSortSetting = _filterModel.Columns.Where(scw => scw.SelectedSortDirection != SortDirections.None).OrderBy(sco => sco.SortNumber).ToList();
            token.ThrowIfCancellationRequested();
            if (listOfSortSetting.Count == 0)
            {
                return listToWriteInExcel;
            }

            var setting = listOfSortSetting[0];
            // Get returns null for rows without the value, and the default comparer ranks null
            // lowest, so such rows come first when ascending and last when descending.
            IOrderedEnumerable<IDictionary<string, object>> order = setting.SelectedSortDirection == SortDirections.Ascending
                ? listToWriteInExcel.OrderBy(ob => Get(ob, setting))
                : listToWriteInExcel.OrderByDescending(obd => Get(obd, setting));

            token.ThrowIfCancellationRequested();
            for (int i = 1; i < listOfSortSetting.Count; i++)
            {
                var columnRow = listOfSortSetting[i];
                order = columnRow.SelectedSortDirection == SortDirections.Ascending
                    ? order.ThenBy(ob => Get(ob, columnRow))
                    : order.ThenByDescending(obd => Get(obd, columnRow));
                token.ThrowIfCancellationRequested();
            }

            return order;
        }

        /// <summary>
        /// Writes bold text with a thin border on all four sides.
        /// </summary>
        private static void SetHeaderCellValue(IXLCell cell, string header)
        {
            cell.SetValue(XLCellValue.FromObject(header));
            cell.Style.Font.Bold = true;
            cell.Style.Border.LeftBorder = XLBorderStyleValues.Thin;
            cell.Style.Border.TopBorder = XLBorderStyleValues.Thin;
            cell.Style.Border.RightBorder = XLBorderStyleValues.Thin;
            cell.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
        }

        /// <summary>
        /// A null value leaves the cell empty but still draws its thin border, so the table grid
        /// stays continuous.
        /// </summary>
        private static void SetCellValue(IXLCell cell, object value)
        {
            if (value is not null)
            {
                cell.SetValue(XLCellValue.FromObject(value));
            }
            cell.Style.Border.LeftBorder = XLBorderStyleValues.Thin;
            cell.Style.Border.TopBorder = XLBorderStyleValues.Thin;
            cell.Style.Border.RightBorder = XLBorderStyleValues.Thin;
            cell.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
        }

        /// <summary>
        /// Copies the files into a folder R-&lt;row&gt; under rootFolderName, beside the workbook,
        /// and returns their paths relative to the workbook folder, joined by ";". For row 3, a
        /// first a.pdf goes to R-3 and a second a.pdf to R-3\2, giving
        /// "&lt;root&gt;\R-3\a.pdf;&lt;root&gt;\R-3\2\a.pdf". An empty group returns null, so no
        /// folder is created.
        /// </summary>
        private string WriteFiles(ICollection<IFile> files, int rowNumber, string rootFolderName, string statusText, CancellationToken token, IProgress<ProgressReportArgs> progress)
        {
            if (files.Count == 0)
            {
                return null;
            }

            var directoryName = Path.GetDirectoryName(_filterModel.XlsxFilePath);
            var directoryRow = Path.Combine(directoryName, rootFolderName, $"R-{rowNumber}");
            Directory.CreateDirectory(directoryRow);
            var stringBuilder = new StringBuilder();
            // Comparison ignores case, so A.pdf and a.pdf count as the same name.
            var writtenPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var file in files)
            {
                // GetFileName drops any directory part of the stored name, so every file lands
                // directly in the row folder or in a numbered subfolder.
                var filePath = Path.Combine(directoryRow, Path.GetFileName(file.Name));
                // другой файл с тем же именем - в подпапку с номером, чтобы не затереть первый
                for (var copy = 2; !writtenPaths.Add(filePath); copy++)
                {
                    filePath = Path.Combine(directoryRow, copy.ToString(), Path.GetFileName(file.Name));
                }
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                progress.Report(new ProgressReportArgs { Text = $"{statusText}; запись файла: \"{file.Name}\"" });
                using var openRead = _fileProvider.OpenRead(file);
                token.ThrowIfCancellationRequested();
                using (var fileStream = File.Create(filePath))
                {
                    // The stream is rewound before copying, so it is always read from its start.
                    openRead.Seek(0, SeekOrigin.Begin);
                    openRead.CopyTo(fileStream);
                }
                token.ThrowIfCancellationRequested();
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Append(";");
                }
                // Removing the workbook directory prefix and the leading separator leaves a path
                // relative to the workbook's folder.
                stringBuilder.Append(filePath.Remove(0, directoryName.Length).TrimStart(Path.DirectorySeparatorChar));
                token.ThrowIfCancellationRequested();
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns the row's value for the column's AttributeName, or null when the row lacks it;
        /// it serves as the sort key.
        /// </summary>
        internal static object Get(IDictionary<string, object> values, ExcelColumnSettingsModel setting)
        {
            if (!values.TryGetValue(setting.AttributeName, out var result))
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Treats two files as equal when both are non-null and their Md5 values match, and hashes
        /// by Md5 with 0 for a null hash, so Distinct keeps one file per content hash.
        /// </summary>
        private class IFileEqualityComparer : IEqualityComparer<IFile>
        {
            public bool Equals(IFile x, IFile y) => x != null && y != null && x.Md5 == y.Md5;

            public int GetHashCode(IFile obj) => obj.Md5?.GetHashCode() ?? 0;
        }
    }
}
