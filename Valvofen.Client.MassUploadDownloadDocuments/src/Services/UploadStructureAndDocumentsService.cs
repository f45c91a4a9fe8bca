using Valvofen.Client.Base.Args;
using Valvofen.Client.Base.Extensions;
using Valvofen.Client.Base.Loaders;
using Valvofen.Client.Base.Managers;
using Valvofen.Client.MassUploadDownloadDocuments.Exceptions;
using Valvofen.Client.MassUploadDownloadDocuments.Models;
using Valvofen.Client.MassUploadDownloadDocuments.Properties;
using Ascon.Pilot.SDK;
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Valvofen.Client.MassUploadDownloadDocuments.Services
{
    /// <summary>
    /// Сервис загрузки структуры и документов.
    /// </summary>
    public class UploadStructureAndDocumentsService : MassDocumentUploadServiceBase
    {
        /// <summary>
        /// Сервис поиска.
        /// </summary>
        private readonly ISearchService _searchService;

        /// <summary>
        /// Менеджер переходов.
        /// </summary>
        private readonly ITransitionManager _transitionManager;

        /// <summary>
        /// Созданные объекты.
        /// </summary>
        private readonly IDictionary<Guid, IDictionary<object, IDataObject>> _existsObjects;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="searchService">Сервис поиска.</param>
        /// <param name="transitionManager">Менеджер переходов.</param>
        /// <param name="model">Макроинструмент.</param>
        public UploadStructureAndDocumentsService(
            IObjectsRepository repository,
            IObjectModifier modifier,
            ISearchService searchService,
            ITransitionManager transitionManager,
            IAttributeFormatParser attributeFormatParser,
            IDataObject selectedProject,
            MassDocumentUploadModel model) :
            base(repository, modifier, attributeFormatParser, selectedProject, model)
        {
            _searchService = searchService;
            _transitionManager = transitionManager;
            // Cache of children by primary key per parent Id. It lives for the whole run, so
            // objects created by earlier rows are found by later ones.
            _existsObjects = new Dictionary<Guid, IDictionary<object, IDataObject>>();
        }

        /// <summary>
        /// Reads the first worksheet of Model.FilePath. Row 2 holds the macros and data starts at
        /// row 3. Each row is committed on its own, its status goes into the column after the last
        /// used one, and the workbook is saved back to the same file at the end.
        /// </summary>
        public async Task UploadStructureAndDocumentsAsync(CancellationToken token, IProgress<ProgressReportArgs> progress)
        {
            progress.Report(new ProgressReportArgs
            {
                IsIndeterminate = true,
                Text = "Подготовка...",
            });
            var excelImportManager = new ExcelImportManager(ObjectsRepository, _searchService, AttributeFormatParser, true);
            using var workbook = new XLWorkbook(Model.FilePath);
            var worksheet = workbook.Worksheets.First();
            // Колонка для статусов добавляется после последней непустой колонки файла макроинструментов.
            var statusColumnNumber = worksheet.LastColumnUsed().ColumnNumber() + 1;
            // Во 2-й строке должны быть макросы.
            progress.Report(new ProgressReportArgs()
            {
                IsIndeterminate = false,
                Minimum = 0,
                Maximum = worksheet.LastColumnUsed().ColumnNumber(),
                Value = 0,
                Text = "Чтение макросов...",
            });
            // Columns 1 through the last used column; the status column is never read as a macro.
            for (var i = 1; i < statusColumnNumber; i++)
            {
                token.ThrowIfCancellationRequested();
                excelImportManager.AddMacro(worksheet, 2, i);
                progress.Report(new ProgressReportArgs
                {
                    Value = i,
                });
            }
            progress.Report(new ProgressReportArgs
            {
                IsIndeterminate = true,
                Text = "Валидация макросов...",
            });
            // За макросами типов структуры должен идти макрос атрибута с атрибутом instanceof.
            excelImportManager.MacrosValidation(true);
            token.ThrowIfCancellationRequested();
            // Последовательность типов, полученная из макросов.
            var typeSequence = MacroSequenceValidation(excelImportManager.MacroManager.MacrosInOrder, token);
            // endType - отдельный тип объекта, последнего уровня в последовательности структуры проекта.
            // Во время загрузки документов из файла, документ создается в контексте endType.
            var endType = ObjectsRepository.GetType(typeSequence.Last());
            token.ThrowIfCancellationRequested();
            var objectLoader = new DataObjectLoader(ObjectsRepository);
            var lastRowUsedNumber = worksheet.LastRowUsed().RowNumber();
            // Number of data rows minus one. With the last used row 10, rows 3..10 are read,
            // countRows is 7, and the progress text runs from 0/7 to 7/7.
            var countRows = lastRowUsedNumber - 3;
            progress.Report(new ProgressReportArgs()
            {
                IsIndeterminate = false,
                Minimum = 2,
                Maximum = lastRowUsedNumber,
                Value = 2,
                // _(Чтение данных. Обработка: {0} строка/{1} строк всего_)
                Text = "Чтение данных...",
            });
            // Обновленные объекты.
            // Используются для информации от ранее обновленном объекте, 
            // чтобы при обновлении таблично-частных атрибутов возвращался объект с порядковым номером системным атрибутом, 
            // без добавления нового, если макросом указан тот же самый порядковый номер.
            var updatedObjects = new HashSet<Guid>();
            // Перезагрузка объектов при ошибке в строке.
            var childrenReload = false;
            var attributeValueSetter = new AttributeValueSetterFromExcel(ObjectsRepository, AttributeFormatParser, _transitionManager);
            // Rows are independent. A failing row discards only its own pending changes and gets
            // an error status, and the loop continues with the next row. Rows that were already
            // applied stay applied.
            for (var numRow = 3; numRow <= lastRowUsedNumber; numRow++)
            {
                progress.Report(new ProgressReportArgs
                {
                    Text = $"Чтение данных. Обработка: {numRow - 3}/{countRows}",// _(Чтение данных. Обработка: {0} строка/{1} строк всего_)
                });// Загрузить данные из Excel.
                token.ThrowIfCancellationRequested();
                var row = worksheet.Row(numRow);
                var statusCell = row.Cell(statusColumnNumber);
                try
                {
                    // Был ли в процессе обновления хоть один объект.
                    var isUpdate = false;
                    // Был ли в процессе хотя бы один созданный объект.
                    var isCreate = false;
                    // Был ли попытка создания документа, которые уже имеет содержимое.
                    var isDocRepeatUpdate = false;
                    // Родительский для текущего имеющегося в процессе хода макросов объект.
                    var parent = SelectedProject;
                    // Словарь значений типа и словаря атрибут-Значение строки файла макроинструментов.
                    // Используется словарь, так как файл строится по тексту макросов иерархий: Тип, макрос1-имя, макрос2-id, ...
                    // а таблица содержит Тип>Атрибуты.
                    var rowValues = await excelImportManager.ExtractDataFromExcelRow(row, token, true);
                    // Последний созданный объект без первичного ключа. 
                    // Создание\загрузка документа будет проходить в endObject.
                    IDataObject endObject = null;
                    // Дочерние объекты родительского для endObject объекта по первичным ключам.
                    IDictionary<object, IDataObject> endChildren = null;
                    foreach (var typeName in typeSequence)
                    {
                        token.ThrowIfCancellationRequested();
                        // An empty value set for a type ends the descent, so deeper levels of this
                        // row are not processed.
                        rowValues.TryGetValue(typeName, out var values);
                        if (!values.Any())
                            break;
                        // Словарь дочерних объектов родительского для текущего типа.
                        var children = await GetChildrenObjects(objectLoader, excelImportManager, parent, typeSequence, childrenReload, token);
                        // Primary Key - первичный ключ объекта, который однозначно идентифицирует объект среди дочерних для родительского объекта.
                        // При PK==null будет всегда создаваться новый объект, что с документами даст каждый раз добавлять копию версии.
                        var primaryKey = excelImportManager.GetPrimaryKeyValue(typeName, rowValues);
                        // Every level except the end type must have a primary key. Without one,
                        // the row could not be matched to an existing object and would create a
                        // duplicate branch. An end-type row without a key always creates a new
                        // object.
                        if (!endType.Name.Equals(typeName) && primaryKey == null)
                        {
                            throw new MissingPrimaryKeyValueException();
                        }
                        IDataObject dataObject;
                        if (primaryKey != null && children.TryGetValue(primaryKey, out dataObject))
                        {   // Обновление найденного объекта.
                            // Если объект уже обновлялся в текущем процессе загрузки Excel.
                            if (updatedObjects.Add(dataObject.Id))
                            {
                                attributeValueSetter.UpdateObjectAttributes(
                                    ObjectModifier,
                                    ObjectModifier.Edit(dataObject),
                                    values,
                                    token);
                                token.ThrowIfCancellationRequested();
                                // Files are attached only to the end type, and only when it is
                                // mountable and not a project.
                                if (endType.Name.Equals(typeName)
                                    && endType.IsMountable // дает определить, что это точно не "папка"
                                    && !endType.IsProject  // дает определить, что это не "Версии проекта"
                                    )
                                {
                                    var filesInfo = GetFilesInformation(excelImportManager, row);
                                    await UpdateDocumentFiles(objectLoader, dataObject, filesInfo, token);
                                }
                                isUpdate = true;
                            }
                            else if (endType.Name.Equals(typeName))
                            {   // Попытка создать документ (настоящее содержимое), который уже был обновлен в текущем процессе (еще в прошлых строках).
                                isDocRepeatUpdate = true;
                            }
                            // Descent continues into the found object even when it was not updated
                            // again. This lets deeper levels of the row still attach to it.
                            parent = dataObject;
                        }
                        else
                        {   // Иначе, создание объекта.
                            var type = ObjectsRepository.GetType(typeName);
                            var objectBuilder = ObjectModifier.Create(parent, type);
                            // Prefilled attributes are added only for new objects; found objects
                            // keep their current values for them.
                            attributeValueSetter.AddPrefilledAttributes(values, type);
                            attributeValueSetter.UpdateObjectAttributes(
                                ObjectModifier,
                                objectBuilder,
                                values,
                                token);
                            parent = objectBuilder.DataObject;
                            // A freshly created object has no children yet, so its cache starts
                            // empty instead of being loaded from the server. Dictionary.Add throws
                            // if this Id is already cached.
                            _existsObjects.Add(parent.Id, new Dictionary<object, IDataObject>());
                            token.ThrowIfCancellationRequested();
                            if (endType.Name.Equals(typeName))
                            {
                                if (endType.IsMountable // дает определить, что это точно не "папка"
                                    && !endType.IsProject  // дает определить, что это не "Версии проекта"
                                    )
                                {
                                    var filesInfo = GetFilesInformation(excelImportManager, row);
                                    await CreateDocumentFiles(objectLoader, parent, filesInfo, token);
                                }
                                // An end object without a key cannot be stored in the sibling
                                // cache yet. It is remembered with its sibling dictionary and
                                // registered under its key after Apply and a reload.
                                if (primaryKey == null)
                                {
                                    endObject = parent;
                                    endChildren = children;
                                }
                            }
                            // Marks the new object as handled. A later row with the same key then
                            // finds it and does not update it again; for the end type, that row
                            // gets the "already updated" status.
                            updatedObjects.Add(parent.Id);
                            if (primaryKey != null)
                            {
                                // Registers the new object in the parent's cache so later rows
                                // find it by key instead of creating a duplicate.
                                children.Add(primaryKey, parent);
                            }
                            isCreate = true;
                        }
                    }
                    // Reset only after the row's descent, so a forced reload applies to the first
                    // row after a failure. If Apply below throws, the catch sets the flag again.
                    childrenReload = false;
                    token.ThrowIfCancellationRequested();
                    progress.Report(new ProgressReportArgs
                    {
                        Text = $"Чтение данных. Обработка: {numRow - 3}/{countRows}, сохранение изменений",// _(Чтение данных. Обработка: {0} строка/{1} строк всего_)
                    });
                    // All creations and edits of the row are committed together. Clear in the
                    // catch blocks discards whatever was pending when the row failed.
                    ObjectModifier.Apply();
                    // Перезагрузка завершившего объекта.
                    if (endObject != null && endChildren != null)
                    {
                        // Reloaded after Apply so the key is read from the stored object. The
                        // indexer adds the entry or replaces an existing one for that key.
                        endObject = (await objectLoader.Load(endObject.Id)).First();
                        var primaryKey = excelImportManager.GetPrimaryKeyValue(endObject);
                        endChildren[primaryKey] = endObject;
                    }
                    // Status priority is repeated document first, then created, then updated,
                    // otherwise no changes.
                    if (isDocRepeatUpdate)
                    {
                        statusCell.SetErrorRowStatus(MassUploadDownloadDocuments.Properties.Resources.UploadStructureAndDocuments_Status_DocumentIsAlreadyUpdated);
                    }
                    else if (isCreate)
                    {            // _(Создан)
                        statusCell.SetCreatedRowStatus(MassUploadDownloadDocuments.Properties.Resources.MassDocumentUpload_Status_Created);
                    }
                    else if (isUpdate)
                    {            // _(Обновлен)
                        statusCell.SetUpdatedRowStatus(MassUploadDownloadDocuments.Properties.Resources.MassDocumentUpload_Status_Updated);
                    }
                    else
                    {            // _(Без изменений)
                        statusCell.SetCreatedRowStatus(MassUploadDownloadDocuments.Properties.Resources.MassDocumentUpload_Status_NoChanges);
                    }
                    endObject = null;
                    endChildren = null;
                }
                catch (OperationCanceledException)
                {
                    // Pending changes of the current row are dropped before rethrowing. Save is
                    // then never reached, so statuses of earlier rows are not written even though
                    // those rows were applied.
                    ObjectModifier.Clear();
                    throw;
                }
                catch (Exception ex)
                {
                    ObjectModifier.Clear();
                    statusCell.SetErrorRowStatus(ex.Message);
                    // Полная перезагрузка объектов для следующей строки.
                    // Необходимо, чтобы числовые значения примитивных атрибутов, 
                    // загрузились заново и не прибавлялись к числу, из строки, вызвавшей исключение.
                    childrenReload = true;
                }
                progress.Report(new ProgressReportArgs
                {
                    Value = numRow,
                });
            }
            progress.Report(new ProgressReportArgs
            {
                IsIndeterminate = true,
                Text = "Сохранение статусов...",
            });
            // Overwrites the source file with the added status column.
            workbook.Save();
        }

        #region {/}
        /// <summary>
        /// Проверяет последовательность типов объектов (уровней структуры проекта) из макросов:<br />
        /// - На повторение в иерархии;<br />
        /// - На возможность добавления во внутрь уровня.
        /// </summary>
        /// <param name="macros">Последовательность макросов: тип-значение.</param>
        /// <param name="token">Токен отмены операции.</param>
        /// <returns>Последовательность Types.Name объектов.</returns>
        private IReadOnlyList<string> MacroSequenceValidation(IEnumerable<MacroManager.MacroInfo> macros, CancellationToken token)
        {
            // Types of macros already left behind. A type may repeat in consecutive macros but
            // must not return after another type: A,A,B gives [A,B], while A,B,A throws on the
            // second A. Macros without a context are skipped, so A, attribute, A counts as
            // consecutive.
            var previousSequenceType = new HashSet<string>();
            var currentSequenceType = new HashSet<string>();
            var sequenceType = new List<string>();
            MacroManager.MacroInfo previousMacro = default;
            foreach (var macro in macros)
            {
                token.ThrowIfCancellationRequested();
                if (macro.Context != null)
                {   // Список всех типов из атрибутов-контекстов макросов.
                    var type = macro.Context.PartName;
                    // Если тип повторяется в предыдущих макросах и не был повтором в текущем макросе, 
                    // то тип обнаружен не в иерархии (суть последовательности).
                    if (previousMacro.Context != null)
                    {   // Если макрос имеет контекст, то это - не макрос атрибута.
                        if (!type.Equals(previousMacro.Context.PartName))
                        {
                            if (previousSequenceType.Contains(type))
                            {   // _(Тип контекста {0} является повтором в последовательности иерархии макросов)
                                throw new RepetitionOfTypeInStructureException(type);
                            }
                        }
                        previousSequenceType.Add(previousMacro.Context.PartName);
                    }
                    // Текущий макрос, для проверки на метод добавления типа в предыдущий.
                    previousMacro = macro;
                    if (currentSequenceType.Add(type))
                    {   // Тип добавляется в последовательность только при первом появлении.
                        sequenceType.Add(type);
                    }
                }
            }
            // Словарь типов объектов, не помеченных как удаленные.
            var types = ObjectsRepository.GetTypes()
                .Where(t => !t.IsDeleted)
                .ToDictionary(tks => tks.Name);
            // Корневой тип объекта, в который будем ставить макросы - это тип выбранного проекта.
            var parentType = SelectedProject.Type;
            // Each type must be an allowed child of the one before it, starting from the selected
            // project's type. For project type P and sequence [A,B], A must be in P.Children and B
            // in A.Children.
            foreach (var typeName in sequenceType)
            {
                token.ThrowIfCancellationRequested();
                // A type named by a macro that is deleted or absent throws KeyNotFoundException
                // here.
                var childType = types[typeName];
                if (!parentType.Children.Contains(childType.Id))
                {   // Если проверяемый тип не является потомком предыдущего типа, значит путь в иерархии прервался на проверяемом типе.
                    // _(Тип: "{1}" не может находиться внутри типа: "{0}"))
                    throw new InvalidTypeForLevelException(parentType.Title, childType.Title);
                }
                parentType = childType;
            }
            // Types come in first-appearance order, so the caller treats the last one as the end
            // type.
            return sequenceType;
        }

        /// <summary>
        /// Возвращает дочерние объекты родительского объекта по первичным ключам, в качестве которых
        /// выступают выбранные атрибуты.
        /// </summary>
        /// <param name="objectLoader">Загрузчик серверных объектов.</param>
        /// <param name="importManager">Менеджер импорта макросов из Excel.</param>
        /// <param name="parent">Родительский объект.</param>
        /// <param name="typeSequence">Типы объектов, используемые макросами.</param>
        /// <param name="isReload">Признак принудительной перезагрузки объектов с сервера.</param>
        /// <param name="token">Токен отмены операции.</param>
        /// <returns>Дочерние объекты родительского объекта по первичным ключам.</returns>
        private async Task<IDictionary<object, IDataObject>> GetChildrenObjects(
            DataObjectLoader objectLoader,
            ExcelImportManager importManager,
            IDataObject parent,
            IReadOnlyList<string> typeSequence,
            bool isReload,
            CancellationToken token)
        {
            // The cached dictionary is returned unless a reload is forced. A reload replaces the
            // cached entry below.
            if (_existsObjects.TryGetValue(parent.Id, out var existingByPk) && !isReload)
            {
                return existingByPk;
            }
            // Словарь (pk, object) - словарь дочерних объектов родительского объекта по первичным ключам, 
            // в качестве которых выступают выбранные атрибуты
            IDictionary<object, IDataObject> objectByPk = new Dictionary<object, IDataObject>();
            // Дочерние объекты родительского объекта parent.
            var children = await objectLoader.Load(parent.Children);
            foreach (var child in children)
            {
                token.ThrowIfCancellationRequested();
                // Ключ создается только в случае, если тип является одним из типов макросов.
                if (typeSequence.Contains(child.Type.Name))
                {
                    // Ключ - это находящееся в Excel значение выбранного атрибута для данного типа. Он уникален для дочерних объектов родительского объекта, иначе - неоднозначность алгоритма загрузки.
                    var primaryKey = importManager.GetPrimaryKeyValue(child);
                    // Add throws on a duplicate key among siblings. The row's catch then records
                    // the message as its status.
                    objectByPk.Add(primaryKey, child);
                }
            }
            _existsObjects[parent.Id] = objectByPk;
            return objectByPk;
        }
        #endregion {/}
    }
}
