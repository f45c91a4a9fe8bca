/*
 * Runs reference-book export, import and plugin composition against an in-memory Pilot host. The
 * constructor makes a per-instance temp folder, a draft↔approved state machine, and an item type
 * with code, size, state and a service attribute. It also creates a folder type that accepts the
 * item type and one folder of it. Workbook writes rows into import.xlsx in that folder, and
 * ImportService builds the service from the same model the import window uses. Items indexes all
 * items by code. Dispose deletes the temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Menu;
using ClosedXML.Excel;
using PilotHost;
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.Base.Exceptions.ExcelImport;
using Valvofen.Client.ImportReferenceBooks;
using Valvofen.Client.ImportReferenceBooks.Models;
using Valvofen.Client.ImportReferenceBooks.Services;
using Xunit;

namespace Valvofen.Client.Tests.ReferenceBooks
{
    public class ReferenceBooksTests : IDisposable
    {
        private readonly TestHost _host = new TestHost();
        private readonly TypeInfo _itemType;
        private readonly Guid _folderId;
        private readonly UserState _draft = new UserState { Name = "draft", Title = "Черновик" };
        private readonly UserState _approved = new UserState { Name = "approved", Title = "Утверждён" };
        /// <summary>
        /// A random suffix keeps concurrent test instances from sharing files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "refbooks_" + Guid.NewGuid().ToString("N"));

        public ReferenceBooksTests()
        {
            Directory.CreateDirectory(_dir);
            var repository = _host.Repository;
            repository.UserStates.AddRange(new[] { _draft, _approved });
            var machine = new UserStateMachine();
            machine.StateTransitions[_draft.Id] = new ITransition[] { new Transition { StateTo = _approved.Id } };
            machine.StateTransitions[_approved.Id] = new ITransition[] { new Transition { StateTo = _draft.Id } };
            repository.UserStateMachines.Add(machine);

            _itemType = repository.AddType("valvofen_company",
                new AttributeInfo("code", AttributeType.String, "Код"),
                new AttributeInfo("size", AttributeType.Integer, "Размер"),
                new AttributeInfo("state", AttributeType.UserState, "Состояние", machine.Id.ToString()),
                new AttributeInfo("hidden", AttributeType.String, "Служебный", isService: true));
            var folderType = repository.AddType("referencebook_folder", new AttributeInfo("name", AttributeType.String));
            // Registers the item type as an allowed child of the folder type.
            folderType.ChildTypes.Add(_itemType.Id);
            _folderId = _host.Add(repository.Root.Id, folderType, new { name = "Компании" }).Id;
        }

        public void Dispose() => Directory.Delete(_dir, true);

        private IDataObject Folder => _host.Repository.Find(_folderId);

        /// <summary>
        /// Size is stored as a long and the state as the state's id, matching what the import
        /// writes.
        /// </summary>
        private void AddItem(string code, long size, UserState state) =>
            _host.Add(_folderId, _itemType, new { code, size, state = state.Id });

        /// <summary>
        /// Row array index 0 goes to sheet row 1. Every call writes the same path, so a later call
        /// overwrites an earlier workbook.
        /// </summary>
        private string Workbook(params object[][] rows)
        {
            var path = Path.Combine(_dir, "import.xlsx");
            using (var book = new XLWorkbook())
            {
                var sheet = book.AddWorksheet("Компании");
                for (var r = 0; r < rows.Length; r++)
                    for (var c = 0; c < rows[r].Length; c++)
                        sheet.Cell(r + 1, c + 1).Value = XLCellValue.FromObject(rows[r][c]);
                book.SaveAs(path);
            }
            return path;
        }

        /// <summary>Служба импорта с теми же аргументами, что Main берёт из окна импорта (модель на выбранной папке)</summary>
        private ImportReferenceBooksService ImportService(string path)
        {
            // Only FilePath is set; the type, worksheet and macro row come from the model's own
            // choices for this folder.
            var model = new ImportReferenceBooksModel(_host.Repository, Folder) { FilePath = path };
            return new ImportReferenceBooksService(_host.Repository, _host.Modifier, _host.Search, _host.AttributeFormatParser,
                _host.TransitionManager, Folder, model.SelectedType, model.FilePath, model.SelectedWorksheet, model.RowNumberWithMacros);
        }

        private Dictionary<string, DataObject> Items() =>
            _host.Repository.Objects.Where(o => o.Type == _itemType).ToDictionary(o => (string)o.Attributes["code"]);

        [Fact]
        public async Task Export_WritesTitlesMacrosAndValues_WithStateNamesAndTitles()
        {
            AddItem("C-1", 10, _draft);
            AddItem("C-2", 20, _approved);
            AddItem("C-3", 30, _draft);
            var path = Path.Combine(_dir, "export.xlsx");

            await new ExportReferenceBooksService(_host.Repository, Folder, path).ExportReferenceBooksAsync(default, new Progress());

            using (var book = new XLWorkbook(path))
            {
                var sheet = book.Worksheet(1);
                // The sheet is named after the folder type's name, not the folder's title.
                Assert.Equal("referencebook_folder", sheet.Name);
                Assert.Equal(4, sheet.LastColumnUsed().ColumnNumber());
                // Row 1 holds attribute titles. The fourth column repeats the state title and has
                // no macro in row 2; it carries the state's display title next to its name.
                Assert.Equal(new[] { "Код", "Размер", "Состояние", "Состояние" }, Enumerable.Range(1, 4).Select(c => sheet.Cell(1, c).GetString()));
                Assert.Equal(new[] { "$valvofen_company.code", "$valvofen_company.size", "$valvofen_company.state", "" },
                    Enumerable.Range(1, 4).Select(c => sheet.Cell(2, c).GetString()));
                // Data rows 3 to 5 are joined and sorted because item order is not asserted.
                var rows = Enumerable.Range(3, 3)
                    .Select(r => string.Join("|", Enumerable.Range(1, 4).Select(c => sheet.Cell(r, c).GetString())))
                    .OrderBy(s => s);
                Assert.Equal(new[] { "C-1|10|draft|Черновик", "C-2|20|approved|Утверждён", "C-3|30|draft|Черновик" }, rows);
                // Size is written as a number, not as text.
                Assert.True(sheet.Cell(3, 2).Value.IsNumber);
                Assert.True(sheet.Row(6).IsEmpty());
            }
        }

        [Fact]
        public async Task Import_UpdatesByKey_CreatesNew_MarksBadRow_AndWritesStatusesIntoFile()
        {
            AddItem("C-1", 1, _draft);
            AddItem("C-2", 2, _draft);
            AddItem("C-3", 3, _draft);
            // The code macro carries "!" to mark it as the key. C-1 is updated, C-9 is new, C-2
            // has a size that is not a number, and C-3 has an empty state.
            var path = Workbook(
                new object[] { "Код", "Размер", "Состояние" },
                new object[] { "$valvofen_company.code!", "$valvofen_company.size", "$valvofen_company.state" },
                new object[] { "C-1", 10, "approved" },
                new object[] { "C-9", 90, "draft" },
                new object[] { "C-2", "двадцать", "approved" },
                new object[] { "C-3", 30, "" });

            // default is an empty CancellationToken.
            await ImportService(path).ImportReferenceBooksAsync(default, new Progress());

            var items = Items();
            Assert.Equal(new[] { "C-1", "C-2", "C-3", "C-9" }, items.Keys.OrderBy(k => k));
            Assert.Equal(10L, items["C-1"].Attributes["size"]);
            Assert.Equal(_approved.Id, items["C-1"].Attributes["state"]);
            // C-3 gets its new size despite the empty state cell.
            Assert.Equal(30L, items["C-3"].Attributes["size"]);
            Assert.Equal(_folderId, items["C-9"].ParentId);
            Assert.Equal(90L, items["C-9"].Attributes["size"]);
            Assert.Equal(_draft.Id, items["C-9"].Attributes["state"]);
            // C-2 keeps both its old size and its old state, so a row with a bad value is applied
            // in no column.
            Assert.Equal(2L, items["C-2"].Attributes["size"]);
            Assert.Equal(_draft.Id, items["C-2"].Attributes["state"]);
            Assert.Contains(items["C-9"].Id, Folder.Children);

            using (var book = new XLWorkbook(path))
            {
                var sheet = book.Worksheet("Компании");
                // Column 4, next to the last macro column, receives the status of each data row.
                Assert.Equal("Обновлено", sheet.Cell(3, 4).GetString());
                Assert.Equal("Создано", sheet.Cell(4, 4).GetString());
                // The bad row's status is the message of that exception built with the same
                // arguments.
                Assert.Equal(new ConvertExcelValueToPilotException(2, "size").Message, sheet.Cell(5, 4).GetString());
                Assert.Equal("Обновлено", sheet.Cell(6, 4).GetString());
            }
        }

        [Fact]
        public async Task Import_FailsWithoutKeyMacro_OrWithRepeatedKeyInBook_AndChangesNothing()
        {
            AddItem("C-1", 1, _draft);
            var path = Workbook(
                new object[] { "Код", "Размер" },
                new object[] { "$valvofen_company.code", "$valvofen_company.size" },
                new object[] { "C-1", 10 },
                new object[] { "C-5", 50 });
            // Without a "!" on any macro there is no key column, and the import refuses to start.
            await Assert.ThrowsAsync<PrimaryKeyNotFoundException>(() => ImportService(path).ImportReferenceBooksAsync(default, new Progress()));

            // A second C-1 makes the key ambiguous in the folder; the import fails even though the
            // sheet itself lists only C-7.
            AddItem("C-1", 2, _draft);
            path = Workbook(new object[] { "Код" }, new object[] { "$valvofen_company.code!" }, new object[] { "C-7" });
            await Assert.ThrowsAsync<MultipleObjectsWithOnePrimaryKeyException>(() => ImportService(path).ImportReferenceBooksAsync(default, new Progress()));

            // Neither failed import changed anything: the sizes are still 1 and 2, C-5 and C-7
            // were not created, and only two items exist.
            Assert.Equal(new[] { 1L, 2L }, _host.Repository.Objects.Where(o => o.Type == _itemType)
                .Where(o => (string)o.Attributes["code"] == "C-1").Select(o => (long)o.Attributes["size"]).OrderBy(v => v));
            Assert.Equal(2, _host.Repository.Objects.Count(o => o.Type == _itemType));
        }

        [Fact]
        public void Main_ComposesInHost_AndBuildsNoItemsWithRefusedLicence()
        {
            var failures = new List<string>();
            // Scanning the plugin assembly must yield Main as its only exported type.
            var types = Host.ExportedTypes(typeof(Main).Assembly, failures);
            Assert.Equal(new[] { typeof(Main) }, types);

            var menu = Assert.Single(_host.Compose(types).GetExportedValues<IMenu<ObjectsViewContext>>());
            // The pause gives the license check started during composition time to settle before
            // the menu is built.
            Thread.Sleep(100);
            // "hostItem" stands for an item already present in the host menu.
            var builder = new ItemsBuilder(new[] { "hostItem" });
            menu.Build(builder, new ObjectsViewContext(new[] { Folder }));

            // With the host refusing the license, Build adds nothing to the existing items.
            Assert.Equal(new[] { "hostItem" }, builder.ItemNames);
        }
    }
}
