/*
 * Runs the CRS services against an in-memory Pilot host: sheet generation, updating comments from
 * an edited sheet, and PDF export. The constructor builds a repository with an
 * open→closed/rejected state machine, comment and template types, and a project holding three
 * documents. Remark folders exist only under the first two documents, and a CRS object is linked
 * to all three by CRS_Document relations. It also creates an Excel template whose macro row is row
 * 5. Helpers create comments tagged for a document's current file version, run generation the way
 * the menu handler does, and build the update service. Tests then read back the produced file
 * children and the object attributes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using ClosedXML.Excel;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Pdf.IO;
using PilotHost;
using Valvofen.Client.Base.ModuleConf;
using Valvofen.Client.CRS.Exceptions;
using Valvofen.Client.CRS.Services;
using Valvofen.Client.CRS.ViewModels;
using Xunit;

namespace Valvofen.Client.Tests.CRS
{
    /// <summary>
    /// Модуль CRS: службы, которые запускает Main.OnMenuItemClick, с теми же аргументами, на хосте в памяти
    /// </summary>
    public class CRSTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test starts from its
        /// own host and repository.
        /// </summary>
        private readonly TestHost _host = new TestHost();
        private readonly UserState _open = new UserState { Name = "open", Title = "Открыто" };
        private readonly UserState _closed = new UserState { Name = "closed", Title = "Закрыто" };
        private readonly UserState _rejected = new UserState { Name = "rejected", Title = "Отклонено" };
        /// <summary>
        /// Filled once in the constructor and read by the helpers and tests.
        /// </summary>
        private readonly TypeInfo _doc, _folder, _issue, _remark, _file, _template, _crsType;
        private readonly DataObject _project, _crs, _docA, _docB, _docC, _folderA, _folderB, _templateObj;

        public CRSTests()
        {
            ModuleConfChecker.Init(TestHost.SharedSettings);
            // Resetting the key to empty makes Conf fall back to the default type names "project"
            // and "document", which the types created below use.
            TestHost.SharedSettings.SetValue(ModuleConfChecker.MODULE_SETTINGS_KEY, "");
            var repository = _host.Repository;
            repository.UserStates.AddRange(new[] { _open, _closed, _rejected });
            var machine = new UserStateMachine();
            // An open comment may move to closed or rejected. Both closed and rejected have empty
            // transition lists, so they are final.
            machine.StateTransitions[_open.Id] = new ITransition[] { new Transition { StateTo = _closed.Id }, new Transition { StateTo = _rejected.Id } };
            machine.StateTransitions[_closed.Id] = new ITransition[0];
            machine.StateTransitions[_rejected.Id] = new ITransition[0];
            repository.UserStateMachines.Add(machine);

            var projectType = repository.AddType("project", new AttributeInfo("name", AttributeType.String));
            _doc = repository.AddType("document", new AttributeInfo("code", AttributeType.String));
            _folder = repository.AddType("doc_remarksFolder", new AttributeInfo("annotation_version", AttributeType.DateTime));
            // The state attribute points at the state machine through its id written as a string.
            _issue = repository.AddType("doc_issue", new AttributeInfo("text", AttributeType.String),
                new AttributeInfo("state", AttributeType.UserState, "Состояние", machine.Id.ToString()),
                new AttributeInfo("annotation", AttributeType.String), new AttributeInfo("executor", AttributeType.OrgUnit),
                new AttributeInfo("deadlineDate", AttributeType.DateTime));
            _remark = repository.AddType("doc_remark", new AttributeInfo("text", AttributeType.String), new AttributeInfo("annotation", AttributeType.String));
            _file = repository.AddType("File");
            _template = repository.AddType("valvofen_excel_template", new AttributeInfo("name", AttributeType.String),
                new AttributeInfo("table_start_row", AttributeType.Integer, "Первая строка таблицы"));
            _crsType = repository.AddType("valvofen_document_crs", new AttributeInfo("code", AttributeType.String));

            _project = _host.Add(repository.Root.Id, projectType, new { name = "Проект" });
            // Each document gets one xps file because Comment reads
            // ActualFileSnapshot.Created.Ticks of the document to tag comments.
            _docA = _host.Add(_project.Id, _doc, new { code = "D-1" }, ("D-1.xps", new byte[] { 1 }));
            _docB = _host.Add(_project.Id, _doc, new { code = "D-2" }, ("D-2.xps", new byte[] { 2 }));
            _docC = _host.Add(_project.Id, _doc, new { code = "D-3" }, ("D-3.xps", new byte[] { 3 }));
            // Only documents A and B get a remark folder; document C stays without comments and is
            // used to check link removal.
            _folderA = _host.Add(_docA.Id, _folder, new { annotation_version = DateTime.Now });
            _folderB = _host.Add(_docB.Id, _folder, new { annotation_version = DateTime.Now });
            _crs = _host.Add(_project.Id, _crsType, new { code = "CRS-01" });
            foreach (var doc in new[] { _docA, _docB, _docC })
            {
                var id = Guid.NewGuid();
                // Both ends of each link share one relation Id and the name CRS_Document; the
                // update tests read these relations back from the CRS side.
                _host.Modifier.CreateLink(new Relation { Id = id, TargetId = _crs.Id, Name = "CRS_Document", Type = ObjectRelationType.Manual },
                    new Relation { Id = id, TargetId = doc.Id, Name = "CRS_Document", Type = ObjectRelationType.Manual });
            }
            // Apply commits the pending creations so the objects can be found in the repository.
            _host.Modifier.Apply();

            // Шаблон: шапка (дата, код CRS в последнем столбце листа), подписи, строка макросов таблицы с 5-й строки
            var book = new XLWorkbook();
            var sheet = book.AddWorksheet("CRS");
            sheet.Cell(1, 1).Value = "Лист замечаний";
            // Header macros on row 1: the current date in column 2 and the CRS code in column 6,
            // the last column of the six-column table.
            sheet.Cell(1, 2).Value = "$$CurrentDate";
            sheet.Cell(1, 6).Value = "$valvofen_document_crs.code";
            // Column order fixes the cell numbers the tests read: 1 document code, 2 comment id, 3
            // text, 4 state, 5 counter, 6 graphics.
            var macros = new[] { "$document.code!", "$doc_issue.id!", "$doc_issue.text", "$doc_issue.state", "$$Counter", "$$Graphics" };
            for (var c = 0; c < macros.Length; c++)
            {
                sheet.Cell(4, c + 1).Value = "Столбец " + (c + 1);
                sheet.Cell(5, c + 1).Value = macros[c];
            }
            // table_start_row 5 points at the macro row. The out-of-range test later overwrites
            // this value with 0.
            _templateObj = _host.Add(repository.Root.Id, _template, new { name = "Generate CRS Template", table_start_row = 5L });
            _host.Add(_templateObj.Id, _file, new { __Title = "crs.xlsx" }, ("crs.xlsx", TestHost.ToBytes(book)));
        }

        /// <summary>
        /// Re-reads the object by id, so assertions see attribute values after the latest Apply
        /// rather than the instance captured earlier.
        /// </summary>
        private DataObject Fresh(IDataObject obj) => _host.Repository.Find(obj.Id);

        private DataObject Child(IDataObject parent, string fileName) =>
            Fresh(parent).Children.Select(_host.Repository.Find).Single(o => o.Type == _file && o.ActualFileSnapshot.Files.First().Name == fileName);

        /// <summary>
        /// Builds a one-container annotation XML with a new AnnotationId on each call and a fixed
        /// position of 100,200. Data is escaped with SecurityElement.Escape, so nested XML such as
        /// pencil data is stored as text with &amp;lt; and &amp;gt; entities.
        /// </summary>
        private static string Annotation(string kind, int page = 0, string data = "") =>
            "<ArrayOfAnnotationContainer><AnnotationContainer><AnnotationId>" + Guid.NewGuid() + "</AnnotationId><Version>2024-01-01T00:00:00</Version>" +
            $"<PositionX>100</PositionX><PositionY>200</PositionY><PageNumber>{page}</PageNumber><Data>{SecurityElement.Escape(data)}</Data>" +
            $"<Kind>{kind}</Kind></AnnotationContainer></ArrayOfAnnotationContainer>";

        /// <summary>Замечание в папке замечаний документа, помеченное для текущей версии документа</summary>
        private DataObject Comment(IDataObject doc, IDataObject folder, IType type, string text, UserState state = null, string kind = "TextNote", int page = 0)
        {
            // The extra attribute "annotation" plus the ticks of the document's current snapshot
            // creation time, set to 1, ties the comment to the current file version. In the
            // generation test, an "annotation1" tag stands for an older version.
            var builder = _host.Modifier.Create(folder.Id, type).SetAttribute("text", text).SetAttribute("annotation", Annotation(kind, page))
                .SetAttribute("annotation" + Fresh(doc).ActualFileSnapshot.Created.Ticks, 1L);
            // Without a state argument the comment has no state attribute at all.
            if (state != null)
                builder.SetAttribute("state", state.Id);
            // The id is taken from the builder before Apply, then used to look the committed
            // object up.
            var id = builder.DataObject.Id;
            _host.Modifier.Apply();
            return _host.Repository.Find(id);
        }

        /// <summary>Как Main: окно выбора состояний (его модель представления), затем служба с выбранными состояниями</summary>
        private Task Generate(params UserState[] unchecked_)
        {
            // The view model gets an empty close callback. Its States list is what the service
            // receives, so unchecking states here goes through the same path as the window.
            var vm = new GenerateCRSViewModel(() => { }, _host.Repository, _host.AttributeFormatParser);
            foreach (var state in vm.States.Where(s => unchecked_.Any(u => u.Id == s.UserState.Id)))
                state.IsChecked = false;
            // The CRS is re-read so the service sees the links and files committed so far.
            var service = new GenerateCRSService(_host.Repository, _host.Modifier, _host.Search, _host.FileProvider, Fresh(_crs), vm.States);
            return service.GenerateCRSAsync(CancellationToken.None, new Progress());
        }

        /// <summary>
        /// Built on a fresh CRS for the same reason as Generate; the tests call UpdateCommentsAsync
        /// on the result.
        /// </summary>
        private UpdateCommentsService Update() =>
            new UpdateCommentsService(_host.Repository, _host.Modifier, _host.Search, _host.FileProvider, _host.AttributeFormatParser, _host.TransitionManager, Fresh(_crs));

        [Fact]
        public async Task GenerateCRS_WritesRowPerCommentOfCheckedStates_AndReplacesFileOnSecondRun()
        {
            var c1 = Comment(_docA, _folderA, _issue, "Замечание 1", _open);
            var c2 = Comment(_docA, _folderA, _issue, "Замечание 2", _closed);
            // Of the six comments created in this test, only c1, c2 and c5 are expected as rows.
            // The rejected one is unchecked, the one with empty text has no state and is left out,
            // and the "annotation1" one is tagged for another version.
            Comment(_docA, _folderA, _issue, "Отклонённое", _rejected);
            Comment(_docA, _folderA, _issue, "");
            var c5 = Comment(_docB, _folderB, _issue, "Замечание B");
            _host.Modifier.Create(_folderB.Id, _issue).SetAttribute("text", "К старой версии").SetAttribute("annotation1", 1L);
            _host.Modifier.Apply();

            // Generation is run with the rejected state unchecked.
            await Generate(_rejected);

            // The result is a file child of the CRS named after its code, "CRS-01.xlsx".
            var crsFile = Child(_crs, "CRS-01.xlsx");
            using (var book = _host.Workbook(crsFile, "CRS-01.xlsx"))
            {
                var sheet = book.Worksheet(1);
                Assert.Equal("CRS-01", sheet.Cell(1, 6).GetString());
                Assert.Equal(DateTime.Today, sheet.Cell(1, 2).GetDateTime().Date);
                // Rows 5 to 7 start at the template's table_start_row; row 8 must stay empty,
                // which proves exactly three rows were written.
                var rows = Enumerable.Range(5, 3).Select(r => sheet.Row(r)).ToList();
                Assert.True(sheet.Row(8).IsEmpty());
                // The counter column numbers the written rows 1, 2, 3.
                Assert.Equal(new[] { 1.0, 2.0, 3.0 }, rows.Select(r => r.Cell(5).GetDouble()));
                // Rows are keyed by the id column because the row order is not asserted.
                var byId = rows.ToDictionary(r => Guid.Parse(r.Cell(2).GetString()));
                Assert.Equal(new[] { c1.Id, c2.Id, c5.Id }.OrderBy(g => g), byId.Keys.OrderBy(g => g));
                Assert.Equal(new[] { "D-1", "Замечание 1", "Открыто" }, new[] { 1, 3, 4 }.Select(c => byId[c1.Id].Cell(c).GetString()));
                Assert.Equal("Закрыто", byId[c2.Id].Cell(4).GetString());
                // без состояния: проходит как начальное состояние машины, ячейка состояния пуста
                Assert.Equal(new[] { "D-2", "" }, new[] { 1, 4 }.Select(c => byId[c5.Id].Cell(c).GetString()));
                // The graphics column receives the raw annotation XML of the comment.
                Assert.Equal(c5.Attributes["annotation"], byId[c5.Id].Cell(6).GetString());
            }

            // The second run has all states checked, so the rejected comment is added. The last
            // used row is then 8, and 8 − 4 = 4 rows; the empty-text and old-version comments are
            // still left out.
            await Generate();

            var again = Child(_crs, "CRS-01.xlsx");
            // The same file object is kept, with a second snapshot whose reason is "GenerateCRS".
            Assert.Equal(crsFile.Id, again.Id);
            Assert.Equal(2, again.Snapshots.Count);
            Assert.Equal("GenerateCRS", again.Snapshots.Last().Reason);
            using (var book = _host.Workbook(again, "CRS-01.xlsx"))
                Assert.Equal(4, book.Worksheet(1).LastRowUsed().RowNumber() - 4);
        }

        [Fact]
        public async Task UpdateComments_UpdatesAndCreatesComments_MarksBadRows_AndDropsLinksOfDocumentsNotInSheet()
        {
            var c1 = Comment(_docA, _folderA, _issue, "Замечание 1", _open);
            var c2 = Comment(_docB, _folderB, _issue, "Замечание 2", _closed);
            await Generate();

            var crsFile = Child(_crs, "CRS-01.xlsx");
            var newId = Guid.NewGuid();
            // A RedPencil annotation on page 1 whose data is nested XML; it becomes the graphics
            // cell of the new row.
            var pencil = Annotation("RedPencil", 1, "<PencilData><Geometry>M 0,0 L 10,10</Geometry><Color>#FFFF0000</Color></PencilData>");
            byte[] edited;
            using (var book = _host.Workbook(crsFile, "CRS-01.xlsx"))
            {
                var sheet = book.Worksheet(1);
                // c1's row is found through the id column, because generation order is not fixed.
                var row1 = sheet.RowsUsed().Single(r => r.Cell(2).GetString() == c1.Id.ToString());
                row1.Cell(3).Value = "Исправлено";
                row1.Cell(4).Value = "Закрыто";
                // Row 7 is a new comment for D-2 with a fresh id, counter 3 and pencil graphics.
                // Row 8 names a document code that does not exist.
                object[] created = { "D-2", newId.ToString(), "Новое замечание", "open", 3, pencil };
                object[] unknown = { "D-404", Guid.NewGuid().ToString(), "Нет документа", "Открыто", 4, pencil };
                for (var c = 0; c < 6; c++)
                {
                    sheet.Cell(7, c + 1).Value = XLCellValue.FromObject(created[c]);
                    sheet.Cell(8, c + 1).Value = XLCellValue.FromObject(unknown[c]);
                }
                edited = TestHost.ToBytes(book);
            }
            var file = crsFile.ActualFileSnapshot.Files.First();
            // The edited workbook is stored as a new file snapshot of the same file, so the
            // service reads the edited content.
            _host.Modifier.Edit(crsFile).CreateFileSnapshot("edit").AddOrReplaceFile(file.Name, new MemoryStream(edited), file, DateTime.UtcNow, DateTime.UtcNow, DateTime.UtcNow);
            _host.Modifier.Apply();

            var service = Update();
            // The private _tempFolder is read by reflection to open the copy the service writes
            // statuses into, and to delete it afterwards.
            var tempFolder = (string)typeof(UpdateCommentsService).GetField("_tempFolder", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(service);
            // An exception is expected even though the rows were processed. The assertions below
            // show that statuses were written and the valid rows applied before it was thrown.
            var error = await Record.ExceptionAsync(() => service.UpdateCommentsAsync(CancellationToken.None, new Progress()));
            // Mono: Process.Start(папка) бросает Win32Exception («Cannot find the specified file») раньше InvalidXlsxFileException
            Assert.True(error is InvalidXlsxFileException || error is Win32Exception, error?.ToString());
            string[] statuses;
            using (var book = new XLWorkbook(Path.Combine(tempFolder, "CRS-01.xlsx")))
                statuses = Enumerable.Range(5, 4).Select(r => book.Worksheet(1).Cell(r, 7).GetString()).ToArray();
            Directory.Delete(tempFolder, true);

            Assert.Equal(new[] { "Обновлено", "Обновлено", "Создано", "Документ не найден" },
                statuses.Take(2).OrderBy(s => s).Concat(statuses.Skip(2)));
            Assert.Equal("Исправлено", Fresh(c1).Attributes["text"]);
            Assert.Equal(_closed.Id, Fresh(c1).Attributes["state"]);
            Assert.Equal("Замечание 2", Fresh(c2).Attributes["text"]);
            var added = _host.Repository.Find(newId);
            Assert.Equal(_folderB.Id, added.ParentId);
            Assert.Equal(_issue, added.Type);
            Assert.Equal("Новое замечание", added.Attributes["text"]);
            Assert.Equal(_open.Id, added.Attributes["state"]);
            // The created comment is tagged for the current file version of document B, the way
            // Comment tags the others.
            Assert.Equal(1L, added.Attributes["annotation" + Fresh(_docB).ActualFileSnapshot.Created.Ticks]);
            var annotation = (string)added.Attributes["annotation"];
            // The annotation id is replaced by the id from the sheet, while the kind and escaped
            // pencil data are kept.
            Assert.Contains($"<AnnotationId>{newId}</AnnotationId>", annotation);
            Assert.Contains("<Kind>RedPencil</Kind>", annotation);
            Assert.Contains("&lt;Geometry&gt;M 0,0 L 10,10&lt;/Geometry&gt;", annotation);
            // The row naming D-404 must not create any object.
            Assert.DoesNotContain(_host.Repository.Objects, o => o.Attributes.TryGetValue("text", out var t) && "Нет документа".Equals(t));

            var links = Fresh(_crs).Relations.Where(r => r.Name == "CRS_Document").Select(r => r.TargetId).ToList();
            // Document C appears in no row, so its link is expected to be removed on both sides; A
            // and B stay linked.
            Assert.Equal(new[] { _docA.Id, _docB.Id }.OrderBy(g => g), links.OrderBy(g => g));
            Assert.DoesNotContain(Fresh(_docC).Relations, r => r.TargetId == _crs.Id);
        }

        [Fact]
        public async Task UpdateComments_KeepsLinkOfDocumentListedOnlyInFailedRow()
        {
            Comment(_docA, _folderA, _issue, "Замечание 1", _open);
            await Generate();
            var crsFile = Child(_crs, "CRS-01.xlsx");
            byte[] edited;
            using (var book = _host.Workbook(crsFile, "CRS-01.xlsx"))
            {
                // Row 6 names D-2 with an empty graphics cell. Per the test name this row fails,
                // yet D-2 must keep its link; document C, listed nowhere, is expected to lose its
                // link.
                object[] noGraphics = { "D-2", Guid.NewGuid().ToString(), "Без графики", "Открыто", 2, "" };
                for (var c = 0; c < 6; c++)
                    book.Worksheet(1).Cell(6, c + 1).Value = XLCellValue.FromObject(noGraphics[c]);
                edited = TestHost.ToBytes(book);
            }
            var file = crsFile.ActualFileSnapshot.Files.First();
            _host.Modifier.Edit(crsFile).CreateFileSnapshot("edit").AddOrReplaceFile(file.Name, new MemoryStream(edited), file, DateTime.UtcNow, DateTime.UtcNow, DateTime.UtcNow);
            _host.Modifier.Apply();

            var service = Update();
            // The exception outcome is not checked here; only the links matter.
            await Record.ExceptionAsync(() => service.UpdateCommentsAsync(CancellationToken.None, new Progress()));
            Directory.Delete((string)typeof(UpdateCommentsService).GetField("_tempFolder", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(service), true);

            var links = Fresh(_crs).Relations.Where(r => r.Name == "CRS_Document").Select(r => r.TargetId).ToList();
            Assert.Equal(new[] { _docA.Id, _docB.Id }.OrderBy(g => g), links.OrderBy(g => g));
        }

        [Fact]
        public async Task Jobs_RefuseTemplateStartRowOutOfRange()
        {
            // A start row of 0 is out of range for both jobs.
            _host.Modifier.Edit(_templateObj).SetAttribute("table_start_row", 0L);
            _host.Modifier.Apply();
            var uploaded = new XLWorkbook();
            uploaded.AddWorksheet("CRS");
            // An uploaded CRS-01.xlsx is added so the update service has a sheet to read.
            _host.Add(_crs.Id, _file, new { __Title = "CRS-01.xlsx" }, ("CRS-01.xlsx", TestHost.ToBytes(uploaded)));

            var generate = await Assert.ThrowsAsync<ExcelRowNumberException>(() => Generate());
            // The message carries the attribute's title from the template type, "Первая строка
            // таблицы".
            Assert.Contains("Первая строка таблицы", generate.Message);
            var update = Update();
            await Assert.ThrowsAsync<ExcelRowNumberException>(() => update.UpdateCommentsAsync(CancellationToken.None, new Progress()));
        }

        [Fact]
        public async Task ExportCommentsToPDF_AddsAnnotationPerComment_ToCopyOfSourcePdf()
        {
            // A two-page PDF lets the test check that each comment lands on the page given by its
            // annotation.
            var pdf = new PdfDocument();
            pdf.AddPage();
            pdf.AddPage();
            var pdfStream = new MemoryStream();
            pdf.Save(pdfStream, false);
            var source = _host.Add(_project.Id, _file, new { __Title = "source.pdf" }, ("source.pdf", pdfStream.ToArray()));
            var document = _host.Add(_project.Id, _doc, new { code = "D/7" });
            var linkId = Guid.NewGuid();
            // The SourceFiles relation, with a shared id on both ends, is how the export finds the
            // source PDF of the document.
            _host.Modifier.CreateLink(new Relation { Id = linkId, TargetId = document.Id, Type = ObjectRelationType.SourceFiles },
                new Relation { Id = linkId, TargetId = source.Id, Type = ObjectRelationType.SourceFiles });
            _host.Modifier.Apply();
            var folder = _host.Add(document.Id, _folder, new { annotation_version = DateTime.Now });
            Comment(document, folder, _remark, "Опечатка");
            // The remark sits on page 0 and the issue on page 1. The issue then gets an executor
            // and a deadline, which appear in its exported text.
            var issue = Comment(document, folder, _issue, "Уточнить размер", _open, "TextStickyNote", 1);
            _host.Modifier.Edit(issue).SetAttribute("executor", new[] { 1 }).SetAttribute("deadlineDate", new DateTime(2025, 3, 1, 0, 0, 0, DateTimeKind.Utc));
            _host.Modifier.Apply();

            var service = new ExportCommentsToPDFService(_host.Repository, _host.Modifier, _host.FileProvider, Fresh(document));
            // Mono.Runtime is a type that exists only under Mono.
            if (Type.GetType("Mono.Runtime") != null)
            {
                // Mono (нет PresentationCore): ветка RedPencil держит DrawingVisual в поле конечного автомата
                // <ExportCommentsToPDFAsync>d__10, тип автомата не загружается, и задание не начинается вовсе
                var error = await Record.ExceptionAsync(() => service.ExportCommentsToPDFAsync(CancellationToken.None, new Progress()));
                Assert.True(error is TypeLoadException && error.Message.Contains("PresentationCore"), error?.ToString());
                // On that failure no file child may be created for the document.
                Assert.DoesNotContain(Fresh(document).Children, id => _host.Repository.Find(id).Type == _file);
                return;
            }
            await service.ExportCommentsToPDFAsync(CancellationToken.None, new Progress());

            // The output name includes the document code with "/" turned into "_", so "D/7" gives
            // "CRS-D_7.pdf".
            var result = Child(document, "CRS-D_7.pdf");
            // Import mode is used because the file is only read, for page and annotation counts.
            var output = PdfReader.Open(new MemoryStream(_host.FileBody(result, "CRS-D_7.pdf")), PdfDocumentOpenMode.Import);
            Assert.Equal(2, output.PageCount);
            Assert.Equal(1, output.Pages[0].Annotations.Count);
            var first = output.Pages[0].Annotations[0];
            Assert.Equal("Опечатка", first.Contents);
            Assert.Equal("Иванов И.И.", first.Title);
            Assert.Equal(1, output.Pages[1].Annotations.Count);
            var second = output.Pages[1].Annotations[0];
            // The issue's contents start with an executor line, then the text, then a deadline
            // line, separated by blank lines.
            Assert.StartsWith("Иванов И.И. (Инженер)\n\nУточнить размер\n\nСрок исполнения: ", second.Contents);
        }
    }
}
