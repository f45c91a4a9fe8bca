/*
 * Tests of the Excel import and export engine, run against an in-memory host. The constructor
 * builds the data: two user states and a state machine that allows draft to approved, a reference
 * book holding items R1 and R2, a folder, and a doc type whose attributes cover text, an
 * obligatory title, a user state, a reference book link and an integer. Sheet turns rows of values
 * into a worksheet. Manager registers every header cell of that worksheet as an import macro. The
 * tests then check creating and updating by primary key, refusal of bad headers and cells,
 * ambiguous reference book keys, repeated validation, copying of templates, and the values
 * collected for export and text macros.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using ClosedXML.Excel;
using PilotHost;
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.Base.Exceptions.ExcelImport;
using Valvofen.Client.Base.Exceptions.MarcoValidator;
using Valvofen.Client.Base.Extensions;
using Valvofen.Client.Base.Managers;
using Xunit;

namespace Valvofen.Client.Tests.Base
{
    public class ExcelEngineTests
    {
        /// <summary>
        /// xUnit makes a new instance of the test class for each test, so each test gets its own
        /// host and runs this constructor first.
        /// </summary>
        private readonly TestHost _host = new TestHost();
        private readonly TypeInfo _itemType;
        private readonly TypeInfo _folderType;
        private readonly TypeInfo _docType;
        /// <summary>
        /// Name is the form that sheet cells and GetStringNames use, for example "approved". Title
        /// is what the exported value prints, for example "Утверждён". Each UserState gets its own
        /// new Guid.
        /// </summary>
        private readonly UserState _draft = new UserState { Name = "draft", Title = "Черновик" };
        private readonly UserState _approved = new UserState { Name = "approved", Title = "Утверждён" };
        private readonly DataObject _folder;
        private readonly DataObject _book;

        public ExcelEngineTests()
        {
            var repository = _host.Repository;
            repository.UserStates.AddRange(new[] { _draft, _approved });
            var machine = new UserStateMachine();
            // Draft is the only key, so the shown TransitionManager treats draft as the initial
            // state when the attribute has no value. The only allowed move is draft to approved.
            machine.StateTransitions[_draft.Id] = new ITransition[] { new Transition { StateTo = _approved.Id } };
            repository.UserStateMachines.Add(machine);

            _itemType = repository.AddType("book_item", new AttributeInfo("code", AttributeType.String));
            var bookType = repository.AddType("referencebook_folder", new AttributeInfo("name", AttributeType.String));
            _folderType = repository.AddType("folder", new AttributeInfo("name", AttributeType.String));
            _book = _host.Add(repository.Root.Id, bookType, new { name = "Книга" });
            _host.Add(_book.Id, _itemType, new { code = "R1" });
            _host.Add(_book.Id, _itemType, new { code = "R2" });
            // The shown stub parser reads the state configuration as the machine Guid. From the
            // ref configuration it takes only CreateLink="true" from the ElementBook element.
            _docType = repository.AddType("doc",
                new AttributeInfo("code", AttributeType.String),
                new AttributeInfo("title", AttributeType.String, isObligatory: true),
                new AttributeInfo("state", AttributeType.UserState, configuration: machine.Id.ToString()),
                new AttributeInfo("ref", AttributeType.ElementBook,
                    configuration: $"<Configuration><ElementBook Source=\"{_book.Id}\" ElementsTypes=\"book_item\" CreateLink=\"true\" /></Configuration>"),
                new AttributeInfo("count", AttributeType.Integer));
            _folder = _host.Add(repository.Root.Id, _folderType, new { name = "Папка" });
        }

        /// <summary>
        /// Rows and columns are 0-based here and 1-based in ClosedXML, so rows[0][2] goes to cell
        /// C1. XLCellValue.FromObject keeps 5 as a number, not text.
        /// </summary>
        private static IXLWorksheet Sheet(params object[][] rows)
        {
            var sheet = new XLWorkbook().AddWorksheet("Лист1");
            for (var r = 0; r < rows.Length; r++)
                for (var c = 0; c < rows[r].Length; c++)
                    sheet.Cell(r + 1, c + 1).Value = XLCellValue.FromObject(rows[r][c]);
            return sheet;
        }

        /// <summary>
        /// One macro is added per header cell, from column 1 up to the last used cell of row 1. A
        /// five-cell header therefore gives five AddMacro calls. Every sheet here has at least one
        /// header cell, so LastCellUsed returns a cell.
        /// </summary>
        private ExcelImportManager Manager(IXLWorksheet sheet)
        {
            var manager = new ExcelImportManager(_host.Repository, _host.Search, _host.AttributeFormatParser, true);
            for (var col = 1; col <= sheet.Row(1).LastCellUsed().Address.ColumnNumber; col++)
                manager.AddMacro(sheet, 1, col);
            return manager;
        }

        /// <summary>
        /// The "!" suffix marks the primary key column; the first header case in
        /// Import_RefusesBadSheets shows that leaving it out gives PrimaryKeyNotFoundException. Row
        /// 2 (D-1) matches the existing object and is edited. Row 3 (D-2) matches nothing and is
        /// created in _folder.
        /// </summary>
        [Fact]
        public async Task Import_CreatesAndUpdatesObjects_WithStateByNameAndReferenceBookKey()
        {
            var existing = _host.Add(_folder.Id, _docType, new { code = "D-1", title = "Старый", state = _draft.Id });
            var sheet = Sheet(
                new object[] { "$doc.code!", "$doc.title", "$doc.state", "$doc.ref.code", "$doc.count" },
                new object[] { "D-1", "Обновлён", "approved", "R2", 5 },
                new object[] { "D-2", "Новый", "draft", "R1", 7 });
            var manager = Manager(sheet);
            manager.MacrosValidation(true);
            var setter = new AttributeValueSetterFromExcel(_host.Repository, _host.AttributeFormatParser, _host.TransitionManager);
            // The dictionary is built once from the existing objects and keyed by their primary
            // key values. Each row is looked up through GetPrimaryKeyValue("doc", values).
            var documents = manager.CreateDocumentDictionary(new IDataObject[] { existing });

            foreach (var row in new[] { 2, 3 })
            {
                var values = await manager.ExtractDataFromExcelRow(sheet.Row(row));
                var builder = documents.TryGetValue(manager.GetPrimaryKeyValue("doc", values), out var doc)
                    ? _host.Modifier.Edit(doc)
                    : _host.Modifier.Create(_folder, _docType);
                setter.UpdateObjectAttributes(_host.Modifier, builder, values["doc"], default);
                // Apply commits each row's builder before the next row gets its own.
                _host.Modifier.Apply();
            }

            var docs = _host.Repository.Objects.Where(o => o.Type == _docType).ToDictionary(o => (string)o.Attributes["code"]);
            var items = _host.Repository.Objects.Where(o => o.Type == _itemType).ToDictionary(o => (string)o.Attributes["code"]);
            Assert.Equal(2, docs.Count);
            Assert.Equal("Обновлён", docs["D-1"].Attributes["title"]);
            // The state moves from draft to approved, the one transition the machine allows.
            Assert.Equal(_approved.Id, docs["D-1"].Attributes["state"]);
            // The ref attribute is stored as a string array of item Ids. The "R2" cell is resolved
            // to that item's Id, and a relation to it is added.
            Assert.Equal(new[] { items["R2"].Id.ToString() }, (string[])docs["D-1"].Attributes["ref"]);
            // The integer cell is stored as a long, so 5 becomes 5L.
            Assert.Equal(5L, docs["D-1"].Attributes["count"]);
            Assert.Contains(docs["D-1"].Relations, r => r.TargetId == items["R2"].Id);
            Assert.Equal(_folder.Id, docs["D-2"].ParentId);
            Assert.Equal(_draft.Id, docs["D-2"].Attributes["state"]);
            Assert.Equal(7L, docs["D-2"].Attributes["count"]);
        }

        [Fact]
        public async Task Import_RefusesBadSheets()
        {
            // Without "!" there is no key. With the argument true, the missing obligatory title is
            // refused. An unknown type or attribute is refused already while Manager adds macros,
            // before any validation.
            Assert.Throws<PrimaryKeyNotFoundException>(() => Manager(Sheet(new object[] { "$doc.code", "$doc.title" })).MacrosValidation());
            Assert.Throws<MissingRequiredAttributesException>(() => Manager(Sheet(new object[] { "$doc.code!" })).MacrosValidation(true));
            Assert.Throws<TypeNotFoundException>(() => Manager(Sheet(new object[] { "$nodoc.code!" })));
            Assert.Throws<TypeHasNoAttributeException>(() => Manager(Sheet(new object[] { "$doc.nothing!" })));

            // Row 2 leaves the obligatory title empty. Row 3 names a state that is in no
            // UserState. Row 4 names a key that no reference book item has.
            var sheet = Sheet(new object[] { "$doc.code!", "$doc.title", "$doc.state", "$doc.ref.code" },
                new object[] { "D-3", "", "draft", "R1" },
                new object[] { "D-4", "x", "unknown", "R1" },
                new object[] { "D-5", "x", "draft", "R9" });
            var manager = Manager(sheet);
            manager.MacrosValidation();
            await Assert.ThrowsAsync<RequiredColumnException>(() => manager.ExtractDataFromExcelRow(sheet.Row(2)));
            await Assert.ThrowsAsync<StateNotFoundException>(() => manager.ExtractDataFromExcelRow(sheet.Row(3)));
            await Assert.ThrowsAsync<ReferenceBookItemNotFoundException>(() => manager.ExtractDataFromExcelRow(sheet.Row(4)));
        }

        [Fact]
        public async Task ReferenceBook_WithRepeatedKey_IsRefused()
        {
            // A second R1 item makes that key match two items, so the lookup must refuse it.
            _host.Add(_book.Id, _itemType, new { code = "R1" });
            var sheet = Sheet(new object[] { "$doc.code!", "$doc.ref.code" }, new object[] { "D-6", "R1" });
            var manager = Manager(sheet);
            manager.MacrosValidation();
            await Assert.ThrowsAsync<MultipleReferenceBookValuesForKeyException>(() => manager.ExtractDataFromExcelRow(sheet.Row(2)));
        }

        [Fact]
        public void Validation_Repeated_TakesPrimaryKeyOfCurrentMacros()
        {
            var doc = _host.Add(_folder.Id, _docType, new { code = "D-7", title = "Заголовок" });
            var manager = Manager(Sheet(new object[] { "$doc.code!", "$doc.title" }));
            manager.MacrosValidation();
            // Validating twice, then clearing and adding "$doc.title!" at cell (1,1), must leave
            // title as the key. GetPrimaryKeyValue therefore returns the title, not the code D-7.
            manager.MacrosValidation();
            manager.ClearMacroList();
            manager.AddMacro("$doc.title!", 1, 1);
            manager.MacrosValidation();
            Assert.Equal("Заголовок", manager.GetPrimaryKeyValue(doc));
        }

        [Fact]
        public async Task TemplateCopy_IsAwaitedAndFailsToCaller()
        {
            var templateType = _host.Repository.AddType("valvofen_excel_template", new AttributeInfo("name", AttributeType.String));
            var template = _host.Add(_host.Repository.Root.Id, templateType, new { name = "Шаблон" });
            // A "File" object holding bytes 1, 2, 3 under the template is what FindAndCreateCopy
            // copies.
            _host.Add(template.Id, _host.Repository.AddType("File"), null, ("t.xlsx", new byte[] { 1, 2, 3 }));
            var manager = new ExcelTemplateManager(_host.Search, _host.Repository, _host.FileProvider);
            var path = Path.GetTempFileName();
            // GetTempFileName creates an empty file, and the copy overwrites it. The later call
            // reuses the path after it is deleted.
            await manager.FindAndCreateCopy("Шаблон", path);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(path));
            File.Delete(path);
            await Assert.ThrowsAsync<ExcelTemplateNotFoundException>(() => manager.FindAndCreateCopy("Нет такого", path));
        }

        [Fact]
        public async Task Export_CollectsOwnParentAndLinkMacros()
        {
            var linkedType = _host.Repository.AddType("crs", new AttributeInfo("code", AttributeType.String));
            var linked = _host.Add(_folder.Id, linkedType, new { code = "CRS-1" });
            var doc = _host.Add(_folder.Id, _docType, new { code = "D-1", title = "Документ", state = _approved.Id, @ref = new string[0] });
            var id = Guid.NewGuid();
            // Both relations share one Id, and each one targets one of the two objects.
            _host.Modifier.CreateLink(new Relation { Id = id, TargetId = doc.Id, Type = ObjectRelationType.Link },
                new Relation { Id = id, TargetId = linked.Id, Type = ObjectRelationType.Link });
            _host.Modifier.Apply();
            // doc is read again after Apply, so the export sees the stored object together with
            // its new link.
            doc = _host.Repository.Find(doc.Id);

            var export = new ExcelExportManager(_host.Repository, true);
            // The macros cover an own attribute, a state, a parent attribute, a linked object of
            // type crs, the creator, and a reference holding an empty array.
            foreach (var macro in new[] { "$doc.code", "$doc.state", "$doc.parent.name", "$doc.link.crs.code", "$doc.creator", "$doc.ref.code" })
                export.AddMacro(macro);
            var values = await export.CollectAttributeValues(doc);

            Assert.Equal("D-1", values["$doc.code"]);
            Assert.Equal("Утверждён", values["$doc.state"].ToString());
            Assert.Equal("approved", ((ExportManager.UserStateInfo)values["$doc.state"]).GetStringNames());
            Assert.Equal("Папка", values["$doc.parent.name"].ToString());
            Assert.Equal("CRS-1", values["$doc.link.crs.code"].ToString());
            Assert.Equal(_host.Repository.CurrentPerson.DisplayName, values["$doc.creator"].ToString());
            // An empty reference array exports as an empty string.
            Assert.Equal("", values["$doc.ref.code"]);

            var text = new TextMacroManager(_host.Repository, true);
            // doc has no count, so {$doc.count} adds nothing. The built text therefore ends right
            // after ")".
            text.AddMacrosFromText("Документ {$doc.code} ({$doc.parent.name}){$doc.count}");
            await text.ExtractsValueOfMacrosFromObject(doc);
            Assert.Equal("Документ D-1 (Папка)", text.Build("Документ {$doc.code} ({$doc.parent.name}){$doc.count}"));
        }
    }
}
