/*
 * Imports rows of the first worksheet of an Excel workbook as documents of one type in the
 * selected project, then can publish their files. Row 2 holds column macros, data starts at row 3,
 * and each row's result is written into a new status column just right of the last used one.
 * Existing project documents are keyed by primary key, so a matching row edits its document and
 * any other row creates one under its parent_id. File objects collected per document during the
 * import are used afterwards by PublishFilesAsync, which runs only if the import reached its end.
 */
using Ascon.Pilot.SDK;
using ClosedXML.Excel;
using Valvofen.Client.Base;
using Valvofen.Client.Base.Args;
using Valvofen.Client.Base.Extensions;
using Valvofen.Client.Base.Managers;
using Valvofen.Client.Base.Utils;
using Valvofen.Client.MassUploadDownloadDocuments.Exceptions;
using Valvofen.Client.MassUploadDownloadDocuments.Enums;
using Valvofen.Client.MassUploadDownloadDocuments.Models;
using Valvofen.Client.MassUploadDownloadDocuments.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DataObjectLoader = Valvofen.Client.Base.Loaders.DataObjectLoader;
using System.Printing;

namespace Valvofen.Client.MassUploadDownloadDocuments.Services
{
    /// <summary>
    /// Calls must go in order: MassDocumentUploadAsync first, then PublishFilesAsync, which reads
    /// state the import leaves behind.
    /// </summary>
    public class MassDocumentUploadService : MassDocumentUploadServiceBase
    {
        /// <summary>
        /// The constructor keeps these four services; the repository, modifier, parser, project and
        /// model go to the base class.
        /// </summary>
        private readonly ISearchService _searchService;
        private readonly ITransitionManager _transitionManager;
        private readonly IPilotStorageCommandController _pilotStorageCommandController;
        private readonly IPilotDialogService _pilotDialogService;

        /// <summary>
        /// Parent lookups are cached for the service's lifetime, negative results included, so a
        /// parent found missing once counts as missing for the rest of the run.
        /// </summary>
        private readonly IDictionary<Guid, ParentInfo> _cacheOfParents = new Dictionary<Guid, ParentInfo>();
        /// <summary>
        /// Maps a document id to the file objects created or updated for it; only documents with at
        /// least one file get an entry.
        /// </summary>
        private readonly Dictionary<Guid, IReadOnlyCollection<IDataObject>> _publishInfos = new Dictionary<Guid, IReadOnlyCollection<IDataObject>>();
        /// <summary>
        /// Set only after the workbook is saved; a cancelled or failed import leaves it false and
        /// publishing is skipped.
        /// </summary>
        private volatile bool _mainProcessCompletedSuccessfully;
        public MassDocumentUploadService(
            IObjectsRepository repository,
            IObjectModifier modifier,
            ISearchService searchService,
            ITransitionManager transitionManager,
            IAttributeFormatParser attributeFormatParser,
            IPilotStorageCommandController pilotStorageCommandController,
            IPilotDialogService pilotDialogService,
            IDataObject selectedProject,
            MassDocumentUploadModel model)
            : base(
                repository,
                modifier,
                attributeFormatParser,
                selectedProject,
                model)
        {
            _searchService = searchService;
            _transitionManager = transitionManager;
            _pilotStorageCommandController = pilotStorageCommandController;
            _pilotDialogService = pilotDialogService;
        }

        /// <summary>
        /// Reads the macros, checks they target a single type, loads that type's existing
        /// documents, then creates or updates one document per row. Each row is applied on its own,
        /// so one row's error does not stop the others.
        /// </summary>
        public async Task MassDocumentUploadAsync(CancellationToken token, IProgress<ProgressReportArgs> progress)
        {
            progress.Report(new ProgressReportArgs
            {
                IsIndeterminate = true,
                Text = "Подготовка..."
            });
            var importManager = new ExcelImportManager(ObjectsRepository, _searchService, AttributeFormatParser);
            using (var workbook = new XLWorkbook(Model.FilePath))
            {
                var worksheet = workbook.Worksheets.First();
                // If the sheet uses columns A to F, statuses go to column 7 (G), and the macro
                // loop below reads columns 1 to 6.
                var statusColumnNumber = worksheet.LastColumnUsed().ColumnNumber() + 1;

                progress.Report(new ProgressReportArgs
                {
                    IsIndeterminate = false,
                    Minimum = 0,
                    Maximum = worksheet.LastColumnUsed().ColumnNumber(),
                    Value = 0,
                    Text = "Чтение макросов..."
                });
                for (var columnIndex = 1; columnIndex < statusColumnNumber; columnIndex++)
                {
                    token.ThrowIfCancellationRequested();
                    importManager.AddMacro(worksheet, 2, columnIndex);
                    progress.Report(new ProgressReportArgs
                    {
                        Value = columnIndex
                    });
                }

                progress.Report(new ProgressReportArgs
                {
                    IsIndeterminate = true,
                    Text = "Валидация макросов..."
                });
                importManager.MacrosValidation(true);
                // Yields the single type name all macros point to; rows are later read under this
                // name.
                var documentTypeName = MacrosValidation(importManager.MacroManager);

                var documentType = ObjectsRepository.GetType(documentTypeName);

                var objectLoader = new DataObjectLoader(ObjectsRepository);
                progress.Report(new ProgressReportArgs
                {
                    Text = "Получение всех документов проекта..."
                });
                var existingDocuments = await GetAllDocumentsFromCurrentProject(importManager, objectLoader, documentTypeName, token, progress);

                token.ThrowIfCancellationRequested();
                var lastRowUsedNumber = worksheet.LastRowUsed().RowNumber();
                // With the last used row at 10, rows 3 to 10 are read and the progress text runs
                // from 0/7 to 7/7.
                var countRows = lastRowUsedNumber - 3;

                progress.Report(new ProgressReportArgs
                {
                    IsIndeterminate = false,
                    Minimum = 2,
                    Maximum = lastRowUsedNumber,
                    Value = 2,
                    Text = "Чтение данных..."
                });

                var attributeValueSetter = new AttributeValueSetterFromExcel(ObjectsRepository, AttributeFormatParser, _transitionManager);
                for (var numRow = 3; numRow <= lastRowUsedNumber; numRow++)
                {
                    progress.Report(new ProgressReportArgs
                    {
                        Text = string.Format("Чтение данных. Обработка: {0}/{1}", numRow - 3, countRows)
                    });
                    token.ThrowIfCancellationRequested();
                    var row = worksheet.Row(numRow);
                    var statusCell = row.Cell(statusColumnNumber);
                    try
                    {
                        // Values come back grouped by type name, which is why the document's
                        // values are taken by documentTypeName below.
                        var rowValues = await importManager.ExtractDataFromExcelRow(row, token);
                        // Files are read from the row only for mountable types that are not
                        // projects; other types get an empty FilesInfo, so no file objects are
                        // made for them.
                        var filesInfo = documentType.IsMountable && !documentType.IsProject
                            ? GetFilesInformation(importManager, row)
                            : new FilesInfo(new List<string>(), null, null);
                        var documentValues = rowValues[documentTypeName];

                        // A null key can never match an existing document, so such a row always
                        // creates a new one.
                        var pk = importManager.GetPrimaryKeyValue(documentTypeName, rowValues);
                        var isUpdated = false;
                        var isCreated = false;

                        token.ThrowIfCancellationRequested();
                        IReadOnlyCollection<IDataObject> filesDo;
                        // A key found among project documents, including ones created by earlier
                        // rows, turns the row into an update.
                        if (pk != null && existingDocuments.TryGetValue(pk, out var documentObject))
                        {
                            attributeValueSetter.UpdateObjectAttributes(
                                ObjectModifier,
                                ObjectModifier.Edit(documentObject),
                                documentValues,
                                token);
                            isUpdated = true;
                            // The object is reloaded after its attributes are edited and the cache
                            // entry replaced, so file handling and later rows with the same key
                            // see the current state.
                            documentObject = (await objectLoader.Load(documentObject.Id)).First();
                            existingDocuments[pk] = documentObject;

                            filesDo = await UpdateDocumentFiles(objectLoader, documentObject, filesInfo, token);

                            token.ThrowIfCancellationRequested();
                            progress.Report(new ProgressReportArgs
                            {
                                Text = string.Format("Чтение данных. Обработка: {0}/{1}, сохранение изменений", numRow - 3, countRows)
                            });
                            ObjectModifier.Apply();
                        }
                        else
                        {
                            isCreated = true;
                            // The new object is only staged; nothing is stored until Apply below.
                            documentObject = await CreateDocument(objectLoader, attributeValueSetter, documentValues, documentType, token, progress);

                            filesDo = await CreateDocumentFiles(objectLoader, documentObject, filesInfo, token);

                            token.ThrowIfCancellationRequested();
                            progress.Report(new ProgressReportArgs
                            {
                                Text = string.Format("Чтение данных. Обработка: {0}/{1}, сохранение изменений", numRow - 3, countRows)
                            });
                            ObjectModifier.Apply();

                            // Without a key from the row, the stored document is reloaded and its
                            // key taken from the object itself, so later rows can find it.
                            if (pk == null)
                            {
                                documentObject = (await objectLoader.Load(documentObject.Id)).First();
                                pk = importManager.GetPrimaryKeyValue(documentObject);
                            }

                            existingDocuments.Add(pk, documentObject);
                        }

                        if (isCreated)
                        {
                            // In linked-folder mode a new document is marked as created without
                            // files whenever the row listed files.
                            if (filesInfo.Files.Count > 0 && Model.FilePlacementMode == FilePlacementModes.ToLinkedFolder)
                            {
                                statusCell.SetCreatedRowStatus(Resources.MassDocumentUpload_Status_CreatedWithoutFiles);
                            }
                            else
                            {
                                statusCell.SetCreatedRowStatus(Resources.MassDocumentUpload_Status_Created);
                            }
                        }
                        else if (isUpdated)
                        {
                            statusCell.SetUpdatedRowStatus(Resources.MassDocumentUpload_Status_Updated);
                        }
                        else
                        {
                            statusCell.SetCreatedRowStatus(Resources.MassDocumentUpload_Status_NoChanges);
                        }

                        // Only documents that got file objects are queued for publishing; a later
                        // row for the same document replaces its entry.
                        if (filesDo.Count > 0)
                            _publishInfos[documentObject.Id] = filesDo;
                    }
                    catch (OperationCanceledException)
                    {
                        // Drops the row's staged changes before cancellation ends the run; the
                        // workbook is then left unsaved.
                        ObjectModifier.Clear();
                        throw;
                    }
                    catch (Exception exception)
                    {
                        // Clearing stops a failed row's staged edits from being applied with the
                        // next row; the message goes into the status cell and the loop moves on.
                        ObjectModifier.Clear();
                        statusCell.SetErrorRowStatus(exception.Message);
                    }
                    progress.Report(new ProgressReportArgs
                    {
                        Value = numRow
                    });
                }

                progress.Report(new ProgressReportArgs
                {
                    IsIndeterminate = true,
                    Text = "Сохранение статусов..."
                });
                // Saving writes the status column back into the source file.
                workbook.Save();
            }

            _mainProcessCompletedSuccessfully = true;
        }

        /// <summary>
        /// Returns the part name shared by every macro's first part and throws
        /// MacrosForTwoTypesException on the first one that differs. With no macros, First throws
        /// InvalidOperationException.
        /// </summary>
        private static string MacrosValidation(MacroManager macroManager)
        {
            var firstType = macroManager.FirstPartsOfMacros.First().PartName;
            foreach (var macro in macroManager.FirstPartsOfMacros)
            {
                if (!firstType.Equals(macro.PartName))
                {
                    throw new MacrosForTwoTypesException(firstType, macro.PartName);
                }
            }

            return firstType;
        }

        /// <summary>
        /// Publishes one file per queued document, one at a time, waiting for the print queue to go
        /// idle before the next. Errors are logged per document and the completion balloon is still
        /// shown.
        /// </summary>
        public async void PublishFilesAsync()
        {
            if (!Model.NeedPublishFile || !_mainProcessCompletedSuccessfully)
                return;

            foreach (var publishPair in _publishInfos)
            {
                try
                {
                    // Unless the model allows publishing the first file, a document with several
                    // files is logged as an error and skipped.
                    if (!Model.PublicFirstFile && publishPair.Value.Count > 1)
                        throw new Exception(Resources.MassDocumentUpload_Status_PublishMultipleFiles);

                    var publishDo = publishPair.Value.First();
                    var storePath = ObjectsRepository.GetStoragePath(publishDo.Id);
                    // A file without a storage path is mounted first, then its path is polled
                    // every 20 ms for up to 400 ms, which is 20 tries; it may still be null after
                    // that.
                    if (storePath == null)
                    {
                        await ObjectsRepository.MountAsync(publishPair.Key);
                        var waitMill = 400; // ждем 400 мсек или пока подтянется в проект этот документ
                        do
                        {
                            await Task.Delay(20);
                            waitMill -= 20;
                            storePath = ObjectsRepository.GetStoragePath(publishDo.Id);
                        } while (waitMill > 0 && storePath == null);
                    }

                    await Task.Delay(1000);
                    // задержка операции выше, так как принтер подключен не сразу же
                    await Task.Run(() =>
                    {
                        // The publish command runs on a thread pool thread, and the method waits
                        // for it to finish before polling the queue.
                        _pilotStorageCommandController.Execute(PilotStorageCommand.Publish, new[] { storePath });
                    });
                    // The queue is checked every 500 ms for up to 300000 ms, that is up to 600
                    // checks or five minutes.
                    var timeout = 300000;
                    bool? isBusy;
                    do
                    {
                        await Task.Delay(500);
                        timeout -= 500;
                        using var printServer = new LocalPrintServer();
                        using var printQueues = printServer.GetPrintQueues();
                        var printerName = "Pilot XPS"; // захват переменной уносит лямбду с PrintQueue из общего класса <>c (Mono без System.Printing)
                        var printer = printQueues.FirstOrDefault(f => f.Name.Equals(printerName));
                        // A missing printer gives null, which ends the wait at once just like an
                        // idle queue.
                        isBusy = printer?.IsBusy;
                    } while (timeout > 0 & isBusy is true);
                }
                catch (Exception ex)
                {
                    Logger.Error($"{publishPair.Key} {ex.Message}");
                }
            }

            _pilotDialogService.ShowBalloon(Resources.MassDocumentUpload_PublicationCompleted_Title, Resources.MassDocumentUpload_PublicationCompleted_Message, PilotBalloonIcon.Info);
        }

        /// <summary>
        /// Fetches the project's documents of the imported type and returns them keyed by their
        /// primary key values, which the row loop uses for matching.
        /// </summary>
        private async Task<IDictionary<object, IDataObject>> GetAllDocumentsFromCurrentProject(
            ExcelImportManager importManager,
            DataObjectLoader objectLoader,
            string documentTypeName,
            CancellationToken token,
            IProgress<ProgressReportArgs> progress)
        {
            var allDocuments = await ProjectUtil.GetProjectDocuments(
                objectLoader,
                ObjectsRepository,
                _searchService,
                documentTypeName,
                SelectedProject.Id,
                token);

            token.ThrowIfCancellationRequested();

            progress.Report(new ProgressReportArgs
            {
                Text = "Формирование словаря документов..."
            });
            return importManager.CreateDocumentDictionary(allDocuments, token);
        }

        /// <summary>
        /// Needs a parent_id value holding a Guid; without one it throws
        /// MissingMacroValueException. The parent must exist and its type must allow this document
        /// type as a child.
        /// </summary>
        private async Task<IDataObject> CreateDocument(
            DataObjectLoader objectLoader,
            AttributeValueSetterFromExcel attributeValueSetter,
            IDictionary<string, ExcelImportValue> values,
            IType documentType,
            CancellationToken token,
            IProgress<ProgressReportArgs> progress)
        {
            progress.Report(new ProgressReportArgs
            {
                Text = "Создание нового документа"
            });
            if (values.TryGetValue("parent_id", out var parentValue)
                && parentValue.Value is Guid parentId)
            {
                var parentTestResult = await CheckExistenceOfParent(objectLoader, documentType, parentId);
                if (!parentTestResult.Exists)
                {
                    throw new Exception(Resources.MassDocumentUpload_Status_DocumentParentNotFound);
                }

                if (!parentTestResult.CanContainDocument)
                {
                    throw new Exception(Resources.MassDocumentUpload_Status_ParentCannotContainDocuments);
                }

                var documentBuilder = ObjectModifier.Create(parentId, documentType);
                // Prefilled attributes are added to the values before they are written, so they go
                // out with the same update as the row's own values.
                attributeValueSetter.AddPrefilledAttributes(values, documentType);
                attributeValueSetter.UpdateObjectAttributes(ObjectModifier, documentBuilder, values, token);
                // Returns the staged object before it is applied; the caller attaches files and
                // then calls Apply.
                return documentBuilder.DataObject;
            }

            throw new MissingMacroValueException(documentType.Name, "parent_id");
        }

        private async Task<ParentInfo> CheckExistenceOfParent(DataObjectLoader objectLoader, IType documentType, Guid parentId)
        {
            if (_cacheOfParents.TryGetValue(parentId, out var parentInfo))
            {
                return parentInfo;
            }

            var exists = false;
            var canContainDocument = false;
            // The predicate lets the load finish both when the object arrives and when it is
            // reported as nonexistent.
            var parentDataObjects = await objectLoader.Load(parentId, null, p => p.State == DataState.Loaded || p.State == DataState.NonExistent);
            var parent = parentDataObjects.FirstOrDefault();
            // A parent counts as existing only when it loaded and is neither permanently deleted
            // nor in the recycle bin.
            if (parent != null && parent.State != DataState.NonExistent
                && parent.ObjectStateInfo.State != ObjectState.DeletedPermanently
                && parent.ObjectStateInfo.State != ObjectState.InRecycleBin)
            {
                exists = true;
                // Containment is decided by the parent type's list of allowed child type ids.
                canContainDocument = parent.Type.Children.Any(child => child == documentType.Id);
            }

            parentInfo = new ParentInfo(exists, canContainDocument);
            _cacheOfParents[parentId] = parentInfo;
            return parentInfo;
        }

        /// <summary>
        /// Result of one parent check, held in the parent cache.
        /// </summary>
        private struct ParentInfo
        {
            public bool Exists { get; }
            public bool CanContainDocument { get; }

            public ParentInfo(bool exists, bool canContainDocument)
            {
                Exists = exists;
                CanContainDocument = canContainDocument;
            }
        }
    }
}
