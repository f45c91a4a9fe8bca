using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using ClosedXML.Excel;
using PilotHost;
using Valvofen.Client.Base.ModuleConf;
using Valvofen.Client.MassUploadDownloadDocuments.Enums;
using Valvofen.Client.MassUploadDownloadDocuments.Models;
using Valvofen.Client.MassUploadDownloadDocuments.Models.Attributes;
using Valvofen.Client.MassUploadDownloadDocuments.Services;
using Valvofen.Client.MassUploadDownloadDocuments.ViewModels;
using Xunit;
using HostType = PilotHost.TypeInfo;

namespace Valvofen.Client.Tests.Mass
{
    /// <summary>
    /// Задания массовой загрузки и выгрузки (005) через службы, которые запускает Main.OnMenuItemClick, на хосте в памяти
    /// </summary>
    public class MassTests : IDisposable
    {
        private readonly TestHost _host = new TestHost();
        private readonly HostType _file, _folder, _doc, _project;
        private readonly UserState _inWork = new UserState { Name = "in_work", Title = "В работе" };
        private readonly UserState _approved = new UserState { Name = "approved", Title = "Утверждён" };
        private readonly DataObject _projectObj, _folderObj, _existing;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "mass_" + Guid.NewGuid().ToString("N"));

        public MassTests()
        {
            // Conf must be initialised before the type names below are read from it.
            ModuleConfChecker.Init(TestHost.SharedSettings);
            var r = _host.Repository;
            var machine = new UserStateMachine();
            machine.StateTransitions[_inWork.Id] = new ITransition[] { new Transition { StateTo = _approved.Id } };
            machine.StateTransitions[_approved.Id] = new ITransition[0];
            r.UserStates.AddRange(new[] { _inWork, _approved });
            r.UserStateMachines.Add(machine);

            _file = r.AddType("File", S("$Title"));
            // Document and project type names come from Conf, so they match the names the services
            // look up.
            _doc = r.AddType(ModuleConfChecker.Conf.DocumentTypeName, S("code", "Код"), S("name", "Наименование"),
                new AttributeInfo("state", AttributeType.UserState, "Состояние", machine.Id.ToString()),
                new AttributeInfo("stage", AttributeType.String, "Стадия", "<Attr DefaultItemIndex=\"2\"><Item>П</Item><Item>Р</Item></Attr>"),
                new AttributeInfo("format", AttributeType.String, "Формат", "<Attr><Item>A1</Item><Item>A3</Item></Attr>"), // без значения по умолчанию
                new AttributeInfo("mark", AttributeType.ElementBook, "Марка"), new AttributeInfo("mass", AttributeType.Decimal, "Масса"));
            _doc.IsMountable = true;
            _folder = r.AddType("folder", S("name", "Имя"));
            // Documents are allowed under folders, and folders or documents under the project.
            _folder.ChildTypes.Add(_doc.Id);
            _project = r.AddType(ModuleConfChecker.Conf.ProjectTypeName, S("name", "Имя"));
            _project.ChildTypes.AddRange(new[] { _folder.Id, _doc.Id });
            // FilterService keeps saved templates as objects of this type.
            r.AddType("valvofen_filter_template", S("name"), S("type"), S("configuration"));

            _projectObj = _host.Add(r.Root.Id, _project, new { name = "Проект" });
            _folderObj = _host.Add(_projectObj.Id, _folder, new { name = "F0" });
            // D-0 under F0 is the existing document that upload rows update.
            _existing = _host.Add(_folderObj.Id, _doc, new { code = "D-0", name = "Документ D-0", state = _inWork.Id, stage = "Р" });
            _projectObj = Fresh(_projectObj); // выделенный объект - в текущем состоянии, как его даёт клиент
            Directory.CreateDirectory(_dir);
        }

        public void Dispose() => Directory.Delete(_dir, true);

        private static AttributeInfo S(string name, string title = null) => new AttributeInfo(name, AttributeType.String, title);

        private DataObject Fresh(IDataObject obj) => _host.Repository.Find(obj.Id);

        private IEnumerable<DataObject> Children(IDataObject obj) => Fresh(obj).Children.Select(_host.Repository.Find);

        /// <summary>
        /// Single fails on zero or several matches. Calling Equals on value means a missing
        /// attribute never matches.
        /// </summary>
        private DataObject Child(IDataObject parent, string attr, string value) =>
            Children(parent).Single(c => value.Equals(c.Attributes.TryGetValue(attr, out var v) ? v : null));

        /// <summary>
        /// The file body is its name in UTF-8, so content checks compare against the name.
        /// </summary>
        private DataObject AddFile(IDataObject parent, string name) => _host.Add(parent.Id, _file, new { __Title = name }, (name, Encoding.UTF8.GetBytes(name)));

        /// <summary>Книга макросов: строка 1 - заголовки, строка 2 - макросы, далее значения; файлы из ячеек создаются рядом</summary>
        private string Workbook(string[] macros, params string[][] rows)
        {
            using (var wb = new XLWorkbook())
            {
                var ws = wb.AddWorksheet("Лист1");
                for (var c = 0; c < macros.Length; c++)
                {
                    // The header is the macro without $ and !, e.g. "$document.code!" gives
                    // "document.code".
                    ws.Cell(1, c + 1).Value = macros[c].Trim('$', '!');
                    ws.Cell(2, c + 1).Value = macros[c];
                    for (var i = 0; i < rows.Length; i++)
                    {
                        // Values start at row 3, under the header and macro rows.
                        ws.Cell(i + 3, c + 1).Value = rows[i][c];
                        if (macros[c] == "$$Files")
                            foreach (var name in rows[i][c].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                                File.WriteAllText(Path.Combine(_dir, name.Trim()), name);
                    }
                }
                // The path is always the same, so each call overwrites the previous workbook.
                var path = Path.Combine(_dir, "macros.xlsx");
                wb.SaveAs(path);
                return path;
            }
        }

        private static List<string> Statuses(string path)
        {
            using (var wb = new XLWorkbook(path))
            {
                var ws = wb.Worksheets.First();
                // The upload writes one status per data row into the last used column. Data rows
                // run from row 3 to the last used row.
                var column = ws.LastColumnUsed().ColumnNumber();
                return Enumerable.Range(3, ws.LastRowUsed().RowNumber() - 2).Select(r => ws.Cell(r, column).GetString()).ToList();
            }
        }

        private MassDocumentUploadService UploadService(string path) =>
            new MassDocumentUploadService(_host.Repository, _host.Modifier, _host.Search, _host.TransitionManager, _host.AttributeFormatParser,
                _host.StorageCommandController, _host.DialogService, _projectObj, new MassDocumentUploadModel { FilePath = path });

        /// <summary>
        /// Single requires exactly one SourceFiles link on the document.
        /// </summary>
        private static Guid SourceFileOf(IDataObject doc) => doc.Relations.Single(rl => rl.Type == ObjectRelationType.SourceFiles).TargetId;

        [Fact]
        public async Task UploadStructure_CreatesFoldersAndDocuments_UpdatesExisting_AndMarksRepeatedDocument()
        {
            // The last two rows share the key D-0. The first one updates, and the second is
            // reported as already updated and does not overwrite "Новое".
            var path = Workbook(new[] { "$folder.name!", "$document.code!", "$document.name", "$$Files", "$$SourceFile" },
                new[] { "F1", "D-1", "Первый", "a.pdf;a.dwg", "a.dwg" },
                new[] { "F1", "D-2", "Второй", "b.pdf", "" },
                new[] { "F2", "D-3", "Третий", "c.pdf", "" },
                new[] { "F0", "D-0", "Новое", "", "" },
                new[] { "F0", "D-0", "Ещё раз", "", "" });
            var service = new UploadStructureAndDocumentsService(_host.Repository, _host.Modifier, _host.Search, _host.TransitionManager,
                _host.AttributeFormatParser, _projectObj, new MassDocumentUploadModel { FilePath = path });

            await service.UploadStructureAndDocumentsAsync(CancellationToken.None, new Progress());

            Assert.Equal(new[] { "Документ создан.", "Документ создан.", "Документ создан.", "Документ обновлён", "Документ уже обновлён" }, Statuses(path));
            // F0 is reused, while F1 and F2 are created.
            Assert.Equal(new[] { "F0", "F1", "F2" }, Children(_projectObj).Select(f => f.DisplayName).OrderBy(n => n));
            var f1 = Child(_projectObj, "name", "F1");
            var d1 = Child(f1, "code", "D-1");
            Assert.Equal(new[] { "D-1", "D-2" }, Children(f1).Select(d => d.Attributes["code"]).OrderBy(c => c));
            Assert.Equal(new[] { "a.dwg", "a.pdf" }, Children(d1).Select(f => f.DisplayName).OrderBy(n => n));
            Assert.Equal("a.dwg", _host.Repository.Find(SourceFileOf(d1)).DisplayName);
            Assert.Equal("c.pdf", Encoding.UTF8.GetString(_host.FileBody(Children(Child(Child(_projectObj, "name", "F2"), "code", "D-3")).Single(), "c.pdf")));
            Assert.Equal("Новое", Fresh(_existing).Attributes["name"]);
        }

        [Fact]
        public async Task MassUpload_CreatesUnderParentWithSourceFile_UpdatesExisting_ReportsMissingParent()
        {
            // The parent is given by id. An empty cell still finds the existing D-0 by its code. A
            // random id gives a missing-parent status and no document.
            var path = Workbook(new[] { "$document.code!", "$document.name", "$document.parent_id", "$$Files", "$$SourceFile" },
                new[] { "D-10", "Новый", _folderObj.Id.ToString(), "x.pdf;x.dwg", "x.dwg" },
                new[] { "D-0", "Обновлённое", "", "", "" },
                new[] { "D-11", "Сирота", Guid.NewGuid().ToString(), "", "" });

            await UploadService(path).MassDocumentUploadAsync(CancellationToken.None, new Progress());

            Assert.Equal(new[] { "Документ создан.", "Документ обновлён", "Родительский документ не найден" }, Statuses(path));
            var created = Child(_folderObj, "code", "D-10");
            // The sheet has no state column, yet the new document gets in_work.
            Assert.Equal(_inWork.Id, created.Attributes["state"]);
            Assert.Equal(new[] { "x.dwg", "x.pdf" }, Children(created).Select(f => f.DisplayName).OrderBy(n => n));
            Assert.Equal("x.dwg", _host.Repository.Find(SourceFileOf(created)).DisplayName);
            Assert.Equal("Обновлённое", Fresh(_existing).Attributes["name"]);
            Assert.DoesNotContain(_host.Repository.Objects, o => "D-11".Equals(o.Attributes.TryGetValue("code", out var c) ? c : null));
        }

        [Fact]
        public async Task MassUpload_FilesCellWithSpacesAndTrailingSeparator()
        {
            var path = Workbook(new[] { "$document.code!", "$document.parent_id", "$$Files" }, new[] { "D-12", _folderObj.Id.ToString(), "y.pdf; y.dwg;" });

            await UploadService(path).MassDocumentUploadAsync(CancellationToken.None, new Progress());

            Assert.Equal(new[] { "Документ создан." }, Statuses(path));
            Assert.Equal(new[] { "y.dwg", "y.pdf" }, Children(Child(_folderObj, "code", "D-12")).Select(f => f.DisplayName).OrderBy(n => n));
        }

        private DataObject AddDoc(string code, UserState state, string stage = "Р") =>
            _host.Add(_folderObj.Id, _doc, new { code, name = "Документ " + code, state = state.Id, stage, format = "A3" });

        private FilterModel Filter(FilterService filterService, string codeGlob, IUserState state)
        {
            var filter = new FilterModel(filterService, _project);
            var attributes = filter.AttributesByType[_doc.Name];
            ((AttributeStringModel)attributes.Single(a => a.Attribute.Name == "code")).Value = codeGlob;
            ((AttributeUserStateModel)attributes.Single(a => a.Attribute.Name == "state")).Value = state;
            return filter;
        }

        [Fact]
        public async Task MassDownload_FiltersSortsAndCopiesFiles_AndTheWorkbookUploadsBack()
        {
            var d1 = AddDoc("D-1", _inWork);
            AddFile(d1, "d1.pdf");
            var source = AddFile(d1, "d1.dwg");
            var link = Guid.NewGuid();
            _host.Modifier.CreateLink(new Relation { Id = link, Type = ObjectRelationType.SourceFiles, TargetId = d1.Id },
                new Relation { Id = link, Type = ObjectRelationType.SourceFiles, TargetId = source.Id });
            _host.Modifier.Apply();
            AddFile(AddDoc("D-2", _inWork), "d2.pdf");
            AddDoc("D-3", _approved);
            AddDoc("X-4", _inWork);
            AddDoc("D-5", _inWork, "П"); // Стадия по умолчанию (DefaultItemIndex="2") - «Р»

            var filterService = new FilterService(_host.DialogService, _host.Repository, _host.Modifier, _host.FileProvider);
            var filter = Filter(filterService, "D-*", _inWork);
            foreach (var name in new[] { "code", "name", "state" })
                filter.Columns.Add(_doc, _doc.Attributes.Single(a => a.Name == name));
            // Sorting descending by code gives D-2, D-1, D-0.
            filter.Columns[0].SelectedSortDirection = SortDirections.Descending;
            // This adds the source file column.
            filter.IsSourceFile = true;
            filter.XlsxFilePath = Path.Combine(_dir, "download.xlsx");

            await new MassDocumentDownloadService(filterService, _projectObj, filter).MassDocumentDownloadAsync(CancellationToken.None, new Progress());

            var sep = Path.DirectorySeparatorChar;
            using (var wb = new XLWorkbook(filter.XlsxFilePath))
            {
                var ws = wb.Worksheets.First();
                string Row(int r) => string.Join("|", Enumerable.Range(1, 5).Select(c => ws.Cell(r, c).GetString()));
                Assert.Equal("document.Код|document.Наименование|document.Состояние|Файлы|Исходные файлы", Row(1));
                Assert.Equal("$document.code|$document.name|$document.state|$$Files|$$SourceFile", Row(2));
                // Copied files sit under one folder per sheet row, e.g. row 3 gives
                // Файлы/R-3/d2.pdf with the platform separator.
                Assert.Equal($"D-2|Документ D-2|В работе|Файлы{sep}R-3{sep}d2.pdf|", Row(3));
                Assert.Equal($"D-1|Документ D-1|В работе|Файлы{sep}R-4{sep}d1.pdf;Файлы{sep}R-4{sep}d1.dwg|Исходные файлы{sep}R-4{sep}d1.dwg", Row(4));
                Assert.Equal("D-0|Документ D-0|В работе||", Row(5));
                Assert.Equal(5, ws.LastRowUsed().RowNumber());
                ws.Cell(2, 1).Value = "$document.code!"; // ключ строки отмечает человек
                wb.Save();
            }
            // Source files are copied to their own folder for the same row.
            Assert.Equal("d1.dwg", File.ReadAllText(Path.Combine(_dir, "Исходные файлы", "R-4", "d1.dwg")));

            // Once keyed, the downloaded workbook uploads back as updates. No files are duplicated
            // and the source link is not replaced.
            await UploadService(filter.XlsxFilePath).MassDocumentUploadAsync(CancellationToken.None, new Progress());

            Assert.Equal(new[] { "Документ обновлён", "Документ обновлён", "Документ обновлён" }, Statuses(filter.XlsxFilePath));
            Assert.Equal(new[] { "d1.dwg", "d1.pdf" }, Children(d1).Select(f => f.DisplayName).OrderBy(n => n));
            Assert.Equal(source.Id, SourceFileOf(Fresh(d1)));
            Assert.Equal(_inWork.Id, Fresh(d1).Attributes["state"]);
        }

        [Fact]
        public async Task MassDownload_EmptyElementBookValue_IsExportedAndFilteredAsEmpty()
        {
            // The mark attribute holds an empty ElementBook value.
            var d1 = _host.Add(_folderObj.Id, _doc, new { code = "D-1", stage = "Р", mark = new string[0] });
            var filterService = new FilterService(_host.DialogService, _host.Repository, _host.Modifier, _host.FileProvider);
            var filter = new FilterModel(filterService, _project) { IsFilesFromFilesTab = false, XlsxFilePath = Path.Combine(_dir, "download.xlsx") };
            foreach (var name in new[] { "code", "mark" })
                filter.Columns.Add(_doc, _doc.Attributes.Single(a => a.Name == name));
            filter.Columns[0].SelectedSortDirection = SortDirections.Ascending;

            await new MassDocumentDownloadService(filterService, Fresh(_projectObj), filter).MassDocumentDownloadAsync(CancellationToken.None, new Progress());

            using (var wb = new XLWorkbook(filter.XlsxFilePath))
                Assert.Equal(new[] { "D-0", "D-1", "" }, Enumerable.Range(3, 3).Select(r => wb.Worksheets.First().Cell(r, 1).GetString()));
            var mark = (AttributeReferenceBookModel)filter.AttributesByType[_doc.Name].Single(a => a.Attribute.Name == "mark");
            mark.Value = _existing;
            // With a value set, an empty mark does not match. A mark holding several values
            // matches if any one of them equals the value.
            Assert.False(mark.BeFiltered(Fresh(d1)));
            Assert.True(mark.BeFiltered(_host.Add(_folderObj.Id, _doc, new { mark = new[] { d1.Id.ToString(), _existing.Id.ToString() } })));
        }

        [Fact]
        public void OrgUnitFilter_ShowsNoOldPersonWhenCleared_AndAVacantUnitByTitle()
        {
            var r = _host.Repository;
            r.OrganisationUnits.Add(new OrganisationUnit { Id = 2, Title = "Вакансия" });
            // Unit 1 is selected first, so clearing must not leave its person on display.
            var model = new AttributeOrgUnitModel(null, new AttributeInfo("author", AttributeType.OrgUnit), r) { Value = r.GetOrganisationUnit(1) };
            model.Value = null;
            Assert.Equal("", model.DisplayValue);
            model.Value = r.GetOrganisationUnit(2);
            // A unit with no person is shown by its title in brackets.
            Assert.EndsWith("(Вакансия)", model.DisplayValue);
            model.Value = r.GetOrganisationUnit(1);
            Assert.True(model.BeFiltered(_host.Add(_folderObj.Id, _doc, new { author = new[] { 2, 1 } }))); // любое из нескольких значений
        }

        [Fact]
        public void FilterWindow_SelectAllAttributesIsDisabledWithoutAType()
        {
            var viewModel = new FilterViewModel(new FilterService(_host.DialogService, _host.Repository, _host.Modifier, _host.FileProvider), _projectObj);
            // With no type selected, selecting all attributes is disabled.
            viewModel.SelectedType = null;
            Assert.False(viewModel.SelectAllTypeAttributesCommand.CanExecute());
        }

        [Fact]
        public async Task FilterTemplate_IsSavedLoadedAndRemoved()
        {
            var filterService = new FilterService(_host.DialogService, _host.Repository, _host.Modifier, _host.FileProvider);
            var saved = Filter(filterService, "D-*", _approved);
            saved.Columns.Add(_doc, _doc.Attributes[0]);
            saved.IsSourceFile = true;
            filterService.CreateTemplate(_project.Name, "Мой шаблон", saved);

            var template = (await filterService.LoadTemplates(_project.Name)).Single();
            Assert.Equal("Мой шаблон", template.Name);
            var loaded = Filter(filterService, "*", null);
            var attributes = loaded.AttributesByType[_doc.Name];
            ((AttributeDecimalModel)attributes.Single(a => a.Attribute.Name == "mass")).Value = 5m; // в шаблоне значения нет
            loaded.LoadFromTemplate(template);
            Assert.Null(((AttributeDecimalModel)attributes.Single(a => a.Attribute.Name == "mass")).Value);
            Assert.Equal("D-*", ((AttributeStringModel)attributes.Single(a => a.Attribute.Name == "code")).Value);
            Assert.Equal(_approved.Id, ((AttributeUserStateModel)attributes.Single(a => a.Attribute.Name == "state")).Value.Id);
            // Stage was not saved, so it shows its default.
            Assert.Equal("Р", ((AttributeComboBoxModel)attributes.Single(a => a.Attribute.Name == "stage")).Value);
            Assert.True(loaded.IsSourceFile);
            // The column name joins the type name and the attribute title.
            Assert.Equal("document.Код", loaded.Columns.Single().AttributeName);

            template.RemoveTemplate(filterService);
            Assert.Empty(await filterService.LoadTemplates(_project.Name));
        }
    }
}
