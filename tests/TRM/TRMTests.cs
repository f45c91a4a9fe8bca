/*
 * Exercises the TRM generation, sending and upload services against an in-memory host. Each test
 * builds its own Site, which holds the project, the document, CRS and TRM types, and an Excel
 * template whose row 4 holds the per-file macros. Outgoing builds a TRM linked to two documents,
 * and Generate runs the generation service so the tests can inspect the xlsx and zip children it
 * writes. Incoming takes a sender Site's generated files and attaches them to an incoming TRM on a
 * fresh receiver Site, so the upload tests read exactly what generation produced. Recorder
 * captures progress texts, which lets tests find the written .eml path and inspect the temporary
 * folder before it is removed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using ClosedXML.Excel;
using MimeKit;
using PilotHost;
using Valvofen.Client.Base.Args;
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.Base.ModuleConf;
using Valvofen.Client.TRM.Exceptions;
using Valvofen.Client.TRM.Models;
using Valvofen.Client.TRM.Services;
using Xunit;

namespace Valvofen.Client.Tests.TRM
{
    /// <summary>
    /// Задания TRM (006) через службы, которые запускает Main.OnMenuItemClick, на хосте в памяти
    /// </summary>
    public class TRMTests
    {
        /// <summary>
        /// Each file body has distinct content, so zip entries and uploaded files can be traced
        /// back to their source file by comparing bytes.
        /// </summary>
        private static readonly byte[] D1Pdf = Encoding.UTF8.GetBytes("pdf one"), D1Docx = Encoding.UTF8.GetBytes("docx one"), D2Pdf = Encoding.UTF8.GetBytes("pdf two");

        /// <summary>Рабочее место: типы, проект, шаблон Excel «Generate TRM Template» (шапка в строке 1, таблица со строки 4)</summary>
        private class Site
        {
            /// <summary>
            /// Each Site owns its own host, so no test shares repository state with another; a
            /// sender and a receiver Site can exist side by side.
            /// </summary>
            public readonly TestHost Host = new TestHost();
            public readonly TypeInfo File, Doc, Crs, Trm;
            public readonly DataObject Project, Template;
            public readonly string DocName;

            public Site()
            {
                // Init must run before Conf is read, because the document and project type names
                // below come from it.
                ModuleConfChecker.Init(TestHost.SharedSettings);
                var r = Host.Repository;
                DocName = ModuleConfChecker.Conf.DocumentTypeName;
                File = r.AddType("File");
                Doc = r.AddType(DocName, S("code"), S("name"));
                Crs = r.AddType("valvofen_document_crs", S("code"));
                // recipient_email has a title because the send tests look for that title in the
                // missing-attribute error. ref_to_company is an element-book attribute that holds
                // company ids as strings.
                Trm = r.AddType("valvofen_document_trm", S("code"), S("type"), S("recipient_email", "Эл. почта получателя"),
                    S("name_of_recipient"), new AttributeInfo("ref_to_company", AttributeType.ElementBook));
                Project = Host.Add(r.Root.Id, r.AddType(ModuleConfChecker.Conf.ProjectTypeName, S("name")), new { name = "Проект А" });

                var sheet = new XLWorkbook();
                var ws = sheet.AddWorksheet("TRM");
                // The row 1 header macros are filled once per workbook: the first test expects A1
                // to hold the project name and F1 the TRM code.
                ws.Cell("A1").Value = "$" + ModuleConfChecker.Conf.ProjectTypeName + ".name";
                ws.Cell("F1").Value = "$valvofen_document_trm.code";
                var titles = new[] { "№", "Код", "Наименование", "Файл", "CRS", "Расширение" };
                // Row 4 is expanded into one row per file. For example, the d1.docx row becomes №,
                // D-1, Doc one, d1.docx, CRS-7, .docx, and the CRS cell stays empty for a document
                // with no CRS link.
                var macros = new[] { "$$Counter", $"${DocName}.code!", $"${DocName}.name", "$$FileName", "$$CRS", "$$FileExtension" };
                for (var c = 0; c < 6; c++)
                {
                    ws.Cell(3, c + 1).Value = titles[c];
                    ws.Cell(4, c + 1).Value = macros[c];
                }
                var templateType = r.AddType("valvofen_excel_template", S("name"), new AttributeInfo("table_start_row", AttributeType.Integer, "Строка начала таблицы"));
                // table_start_row must match the macro row (4). One test sets it to 0 to get
                // ExcelRowNumberException, whose message carries this attribute's title.
                Template = Host.Add(r.Root.Id, templateType, new { name = "Generate TRM Template", table_start_row = 4 });
                // The workbook is stored as a File child of the template object, and the services
                // read it from there.
                AddFile(Template, "template.xlsx", TestHost.ToBytes(sheet));
            }

            public static AttributeInfo S(string name, string title = null) => new AttributeInfo(name, AttributeType.String, title);

            /// <summary>
            /// Re-reads the object by id so that children, relations and attributes applied after
            /// the test took its reference are visible.
            /// </summary>
            public DataObject Fresh(IDataObject obj) => Host.Repository.Find(obj.Id);

            /// <summary>
            /// A file is a File-type object titled with its name, with a body stored under the same
            /// name.
            /// </summary>
            public DataObject AddFile(IDataObject parent, string name, byte[] body) => Host.Add(parent.Id, File, new { __Title = name }, (name, body));

            public void Link(IDataObject a, IDataObject b, ObjectRelationType type = ObjectRelationType.Link)
            {
                // Both sides of the relation share one id, which pairs them as a single link.
                // Apply commits the change before the next step reads the repository.
                var id = Guid.NewGuid();
                Host.Modifier.CreateLink(new Relation { Id = id, Type = type, TargetId = a.Id }, new Relation { Id = id, Type = type, TargetId = b.Id });
                Host.Modifier.Apply();
            }

            /// <summary>Исходящий TRM-001, связанный с D-1 (внутренний d1.pdf, файл-источник d1.docx, CRS-7) и D-2 (d2.pdf)</summary>
            public DataObject Outgoing(out DataObject d1, out DataObject d2)
            {
                // D-1 gets three kinds of files: an internal pdf child, a docx linked as a source
                // file, and a CRS linked plainly. D-2 has only an internal pdf, so generation
                // yields three rows and three zip entries.
                d1 = Host.Add(Project.Id, Doc, new { code = "D-1", name = "Doc one" });
                AddFile(d1, "d1.pdf", D1Pdf);
                Link(d1, Host.Add(Project.Id, File, new { __Title = "src" }, ("d1.docx", D1Docx)), ObjectRelationType.SourceFiles);
                Link(d1, Host.Add(Project.Id, Crs, new { code = "CRS-7" }));
                d2 = Host.Add(Project.Id, Doc, new { code = "D-2", name = "Doc two" });
                AddFile(d2, "d2.pdf", D2Pdf);
                var trm = Host.Add(Project.Id, Trm, new { code = "TRM-001", type = "Исходящий" });
                Link(trm, d1);
                Link(trm, d2);
                return trm;
            }

            /// <summary>Как Main: служба с моделью окна, где отмечены внутренние файлы (и по умолчанию файл-источник)</summary>
            public Task Generate(IDataObject trm) =>
                new GenerateTRMService(Host.Repository, Host.FileProvider, Host.Modifier, Host.Search, Fresh(trm), new GenerateTRMModel { IsDocumentFiles = true })
                    .GenerateTRMAsync(CancellationToken.None, new Progress());

            /// <summary>
            /// Child ids are resolved to objects, so tests can assert on display names and bodies.
            /// </summary>
            public IEnumerable<DataObject> Children(IDataObject obj) => Fresh(obj).Children.Select(Host.Repository.Find);

            /// <summary>
            /// Single fails if no child has the name or if two do, which also checks that output
            /// names are unique.
            /// </summary>
            public DataObject Child(IDataObject obj, string name) => Children(obj).Single(c => c.DisplayName == name);
        }

        /// <summary>Ход операции, запоминающий тексты; Seen вызывается сразу, пока служба ждёт</summary>
        private class Recorder : IProgress<ProgressReportArgs>
        {
            public readonly List<string> Texts = new List<string>();
            public Action<string> Seen = text => { };

            public void Report(ProgressReportArgs value)
            {
                // Reports without text, such as pure progress values, are skipped, so Texts holds
                // only messages.
                if (value.Text == null) return;
                Texts.Add(value.Text);
                // Seen runs synchronously inside Report, so a test can inspect files the service
                // is about to delete.
                Seen(value.Text);
            }
        }

        private static byte[] Zip(params (string name, byte[] body)[] files)
        {
            var stream = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after the archive is disposed. Disposal
            // writes the central directory, so ToArray must come after the using block.
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                foreach (var file in files)
                    using (var entry = zip.CreateEntry(file.name).Open())
                        entry.Write(file.body, 0, file.body.Length);
            return stream.ToArray();
        }

        private static byte[] Read(Stream stream)
        {
            var copy = new MemoryStream();
            // Copies an entry or body stream into bytes so it can be compared with the expected
            // arrays.
            stream.CopyTo(copy);
            return copy.ToArray();
        }

        [Fact]
        public async Task Generate_WritesRowPerFileAndZip_AndSecondRunAddsSnapshots()
        {
            var site = new Site();
            var trm = site.Outgoing(out _, out _);

            await site.Generate(trm);

            // The first run creates exactly two children named after the TRM code: the filled
            // workbook and the file archive.
            Assert.Equal(new[] { "TRM-001.xlsx", "TRM-001.zip" }, site.Children(trm).Select(c => c.DisplayName).OrderBy(n => n));
            using (var book = site.Host.Workbook(site.Child(trm, "TRM-001.xlsx"), "TRM-001.xlsx"))
            {
                var ws = book.Worksheet(1);
                Assert.Equal("Проект А", ws.Cell("A1").GetString());
                Assert.Equal("TRM-001", ws.Cell("F1").GetString());
                // Start row 4 plus three files gives a last used row of 6. Any extra or missing
                // row would shift it.
                Assert.Equal(6, ws.LastRowUsed().RowNumber());
                // Rows are keyed by the file-name column (index 3) because the test does not
                // assume a row order. Counters are checked only as the set 1, 2, 3.
                var rows = Enumerable.Range(4, 3).Select(r => Enumerable.Range(1, 6).Select(c => ws.Cell(r, c).GetString()).ToArray())
                    .ToDictionary(row => row[3]);
                Assert.Equal(new[] { "1", "2", "3" }, rows.Values.Select(row => row[0]).OrderBy(v => v));
                Assert.Equal(new[] { "D-1", "Doc one", "d1.pdf", "CRS-7", ".pdf" }, rows["d1.pdf"].Skip(1));
                Assert.Equal(new[] { "D-1", "Doc one", "d1.docx", "CRS-7", ".docx" }, rows["d1.docx"].Skip(1));
                // D-2 has no CRS link, so its CRS cell is empty while its other columns are still
                // filled.
                Assert.Equal(new[] { "D-2", "Doc two", "d2.pdf", "", ".pdf" }, rows["d2.pdf"].Skip(1));
            }
            using (var zip = new ZipArchive(new MemoryStream(site.Host.FileBody(site.Child(trm, "TRM-001.zip"), "TRM-001.zip"))))
            {
                var entries = zip.Entries.ToDictionary(e => e.FullName, e => Read(e.Open()));
                // The archive holds the internal pdfs and the linked source docx as flat entries
                // named after the files.
                Assert.Equal(new[] { "d1.docx", "d1.pdf", "d2.pdf" }, entries.Keys.OrderBy(k => k));
                Assert.Equal(D1Docx, entries["d1.docx"]);
                Assert.Equal(D2Pdf, entries["d2.pdf"]);
            }

            // The second run over the same TRM must not add objects. Each output instead gains a
            // second snapshot with reason GenerateTRM after the initial one with a null reason.
            await site.Generate(trm);

            var outputs = site.Children(trm).ToList();
            Assert.Equal(2, outputs.Count);
            Assert.All(outputs, o => Assert.Equal(new[] { null, "GenerateTRM" }, o.Snapshots.Select(s => s.Reason)));
        }

        [Fact]
        public async Task Generate_RefusesClashingFileNamesAndBadStartRow_WithoutChanges()
        {
            var local = new Site();
            var trm = local.Outgoing(out _, out var d2);
            // A second d2.pdf on the same document clashes inside one document. The error names
            // the document code and the file, and no output is created.
            local.AddFile(d2, "d2.pdf", Encoding.UTF8.GetBytes("other"));
            var error = await Assert.ThrowsAsync<ValvofenException>(() => local.Generate(trm));
            Assert.Contains("D-2", error.Message);
            Assert.Contains("d2.pdf", error.Message);
            Assert.Empty(local.Fresh(trm).Children);

            var global = new Site();
            trm = global.Outgoing(out _, out d2);
            // A d1.pdf under D-2 clashes with D-1's d1.pdf across documents, so the message must
            // name both codes and the file.
            global.AddFile(d2, "d1.pdf", D1Pdf);
            error = await Assert.ThrowsAsync<ValvofenException>(() => global.Generate(trm));
            Assert.True(new[] { "D-1", "D-2", "d1.pdf" }.All(error.Message.Contains), error.Message);

            var badRow = new Site();
            trm = badRow.Outgoing(out _, out _);
            // A start row of 0 is rejected before any output is written, and the error quotes the
            // attribute's title.
            badRow.Host.Modifier.Edit(badRow.Template).SetAttributeAsObject("table_start_row", 0L);
            badRow.Host.Modifier.Apply();
            error = await Assert.ThrowsAsync<ExcelRowNumberException>(() => badRow.Generate(trm));
            Assert.Contains("Строка начала таблицы", error.Message);
            Assert.Empty(badRow.Fresh(trm).Children);
        }

        /// <summary>Отправка: шаблон компании (простой текст), получатель, макросы в теме и тексте, вложения — файлы TRM</summary>
        [Fact]
        public async Task Send_WritesEmlFromCompanyTemplate()
        {
            var site = new Site();
            var r = site.Host.Repository;
            var company = site.Host.Add(r.Root.Id, r.AddType("valvofen_company", Site.S("name")), new { name = "ООО Ромашка" });
            var template = site.Host.Add(r.Root.Id, r.AddType("valvofen_email_template", Site.S("name")), new { name = "Ромашка" });
            // The template .eml uses {$type.attribute} macros in both the Subject header and the
            // plain-text body, and each is replaced from the TRM's attributes.
            site.AddFile(template, "trm.eml", Encoding.UTF8.GetBytes(
                "From: office@valvofen.example\r\nSubject: TRM {$valvofen_document_trm.code}\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n" +
                "Transmittal {$valvofen_document_trm.code} for {$valvofen_document_trm.name_of_recipient}\r\n"));
            // The service reaches this template through the TRM's ref_to_company and the company's
            // link to the template.
            site.Link(company, template);
            var trm = site.Host.Add(site.Project.Id, site.Trm, new
            {
                code = "TRM-001", recipient_email = "bob@example.com", name_of_recipient = "Bob", ref_to_company = new[] { company.Id.ToString() }
            });
            // These bodies are arbitrary: the attachments are simply the TRM's own file children,
            // sent under their names.
            site.AddFile(trm, "TRM-001.xlsx", D1Pdf);
            site.AddFile(trm, "TRM-001.zip", D2Pdf);

            var service = new SendTRMService(r, site.Host.FileProvider, site.Host.Search, site.Fresh(trm));
            var progress = new Recorder();
            var error = await Record.ExceptionAsync(() => service.SendTRMAsync(CancellationToken.None, progress));
            // Mono: Process.Start(папка) бросает Win32Exception («Cannot find the specified file») уже после записи .eml
            Assert.True(error == null || error is Win32Exception, error?.ToString());

            // The last progress text is the folder-opening message followed by the .eml path, so
            // the path is cut out after the prefix.
            var emlPath = progress.Texts.Last().Substring("Открытие папки с файлом: ".Length);
            Assert.Equal("TRM-001.eml", Path.GetFileName(emlPath));
            var message = MimeMessage.Load(emlPath);
            // Keeps the service object reachable until the .eml has been loaded.
            GC.KeepAlive(service);
            var to = message.To.Mailboxes.Single();
            // The recipient's display name comes from name_of_recipient, and the address comes
            // from recipient_email.
            Assert.Equal(("Bob", "bob@example.com"), (to.Name, to.Address));
            Assert.Equal("TRM TRM-001", message.Subject);
            Assert.Contains("Transmittal TRM-001 for Bob", message.TextBody);
            var attachments = message.Attachments.OfType<MimePart>().ToDictionary(a => a.FileName, a =>
            {
                var body = new MemoryStream();
                // Decoding removes the transfer encoding, so the bytes can be compared with the
                // stored file body.
                a.Content.DecodeTo(body);
                return body.ToArray();
            });
            Assert.Equal(new[] { "TRM-001.xlsx", "TRM-001.zip" }, attachments.Keys.OrderBy(k => k));
            Assert.Equal(D2Pdf, attachments["TRM-001.zip"]);
        }

        /// <summary>Без шаблона компании ищется общий шаблон (поиск отвечает Remote); без recipient_email — AttributeIsEmptyException</summary>
        [Fact]
        public async Task Send_FallsBackToGeneralTemplate_AndRequiresRecipientEmail()
        {
            var site = new Site();
            var r = site.Host.Repository;
            var templateType = r.AddType("valvofen_email_template", Site.S("name"));
            var trm = site.Host.Add(site.Project.Id, site.Trm, new { code = "TRM-002" });
            // Builds a new service with a fresh TRM on each call, so the second call sees the
            // general template added in between.
            Task Send() => new SendTRMService(r, site.Host.FileProvider, site.Host.Search, site.Fresh(trm)).SendTRMAsync(CancellationToken.None, new Progress());

            // With no company link and no general template, sending fails before anything else is
            // checked.
            await Assert.ThrowsAsync<EMailTemplateNotFoundException>(Send);

            // Once a template named "EMail TRM Template" exists, the lookup succeeds. The send
            // then stops at the missing recipient_email, and the error cites that attribute's
            // title.
            var general = site.Host.Add(r.Root.Id, templateType, new { name = "EMail TRM Template" });
            site.AddFile(general, "general.eml", Encoding.UTF8.GetBytes("Subject: TRM\r\n\r\nText\r\n"));
            var error = await Assert.ThrowsAsync<AttributeIsEmptyException>(Send);
            Assert.Contains("Эл. почта получателя", error.Message);
        }

        /// <summary>Входящий TRM с xlsx и zip, созданными генерацией у отправителя (в полном zip d2.pdf — в папке docs/)</summary>
        private static async Task<(Site receiver, DataObject incoming, DataObject d1)> Incoming(bool fullZip)
        {
            var sender = new Site();
            var outgoing = sender.Outgoing(out _, out _);
            await sender.Generate(outgoing);
            var xlsx = sender.Host.FileBody(sender.Child(outgoing, "TRM-001.xlsx"), "TRM-001.xlsx");
            // The partial archive omits d2.pdf, so the third row of the workbook has no matching
            // file.
            var zip = fullZip
                ? sender.Host.FileBody(sender.Child(outgoing, "TRM-001.zip"), "TRM-001.zip")
                : Zip(("d1.pdf", D1Pdf), ("d1.docx", D1Docx));
            if (fullZip)
            {
                // d2.pdf переносится в папку архива docs/ (с записью самой папки), строка TRM указывает путь к нему
                var stream = new MemoryStream();
                stream.Write(zip, 0, zip.Length);
                // Update mode needs a readable, writable, seekable stream, so the bytes are copied
                // into a MemoryStream first. leaveOpen keeps that stream available for ToArray
                // after disposal.
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Update, true))
                {
                    archive.GetEntry("d2.pdf").Delete();
                    archive.CreateEntry("docs/");
                    using (var entry = archive.CreateEntry("docs/d2.pdf").Open())
                        entry.Write(D2Pdf, 0, D2Pdf.Length);
                }
                zip = stream.ToArray();
                using (var book = new XLWorkbook(new MemoryStream(xlsx)))
                {
                    // Column 4 is the file-name column. Its path must match the moved entry, or
                    // upload would not find the file.
                    book.Worksheet(1).Column(4).CellsUsed(c => c.GetString() == "d2.pdf").Single().Value = "docs/d2.pdf";
                    xlsx = TestHost.ToBytes(book);
                }
            }

            var receiver = new Site();
            // The receiver already has D-1, with stale pdf content, but has no D-2. Upload should
            // therefore update one document and create the other.
            var d1 = receiver.Host.Add(receiver.Project.Id, receiver.Doc, new { code = "D-1", name = "Doc one" });
            receiver.AddFile(d1, "d1.pdf", Encoding.UTF8.GetBytes("old"));
            // The incoming TRM starts with its own code. Upload is expected to replace it with the
            // code from the workbook header.
            var incoming = receiver.Host.Add(receiver.Project.Id, receiver.Trm, new { code = "IN-1", type = "Входящий" });
            receiver.AddFile(incoming, "TRM-001.xlsx", xlsx);
            receiver.AddFile(incoming, "TRM-001.zip", zip);
            return (receiver, incoming, d1);
        }

        /// <summary>
        /// The upload service also takes the host's attribute format parser and transition manager,
        /// and it reads a fresh copy of the TRM.
        /// </summary>
        private static UploadTRMService Upload(Site site, IDataObject trm) =>
            new UploadTRMService(site.Host.Repository, site.Host.FileProvider, site.Host.Modifier, site.Host.Search,
                site.Host.AttributeFormatParser, site.Host.TransitionManager, site.Fresh(trm));

        [Fact]
        public async Task Upload_UpdatesExistingDocuments_CreatesMissing_LinksEachOnce()
        {
            var (site, incoming, d1) = await Incoming(true);
            // D-9 is linked to the TRM but is not listed in the workbook. Afterwards it has no
            // relations, so upload leaves the TRM linked to exactly the listed documents.
            var stale = site.Host.Add(site.Project.Id, site.Doc, new { code = "D-9", name = "Not in TRM" });
            site.Link(incoming, stale);

            await Upload(site, incoming).UploadTRMAsync(CancellationToken.None, new Progress());

            var docs = site.Host.Repository.Objects.Where(o => o.Type == site.Doc).ToDictionary(o => (string)o.Attributes["code"]);
            Assert.Equal(new[] { "D-1", "D-2", "D-9" }, docs.Keys.OrderBy(k => k));
            // The stale d1.pdf is overwritten rather than duplicated, and the source docx is added
            // as a new child.
            Assert.Equal(new[] { "d1.docx", "d1.pdf" }, site.Children(d1).Select(c => c.DisplayName).OrderBy(n => n));
            Assert.Equal(D1Pdf, site.Host.FileBody(site.Child(d1, "d1.pdf"), "d1.pdf"));
            Assert.Equal(D1Docx, site.Host.FileBody(site.Child(d1, "d1.docx"), "d1.docx"));
            // D-2 is created under the project, with its name taken from the row.
            Assert.Equal(site.Project.Id, docs["D-2"].ParentId);
            Assert.Equal("Doc two", docs["D-2"].Attributes["name"]);
            Assert.Equal(D2Pdf, site.Host.FileBody(site.Child(docs["D-2"], "d2.pdf"), "d2.pdf"));

            var trm = site.Fresh(incoming);
            Assert.Equal("TRM-001", trm.Attributes["code"]);
            Assert.Equal("Входящий", trm.Attributes["type"]);
            Assert.Equal(new[] { docs["D-1"].Id, docs["D-2"].Id }.OrderBy(g => g), trm.Relations.Select(l => l.TargetId).OrderBy(g => g));
            // D-1 appears in two rows but is linked to the TRM only once.
            Assert.Single(docs["D-1"].Relations, l => l.TargetId == trm.Id);
            Assert.Empty(docs["D-9"].Relations);
        }

        [Fact]
        public async Task Upload_RefusesMissingFiles_WithStatusesAndWithoutChanges()
        {
            var (site, incoming, d1) = await Incoming(false);
            var progress = new Recorder();
            string[] statuses = null;
            // The temporary-folder message is reported before the folder is removed, so the
            // validated workbook still exists and its status column 7 can be read.
            progress.Seen = text =>
            {
                const string prefix = "Удаление временной папки: ";
                var xlsx = text.StartsWith(prefix) ? Path.Combine(text.Substring(prefix.Length), "TRM-001.xlsx") : null;
                if (xlsx != null && System.IO.File.Exists(xlsx))
                    using (var book = new XLWorkbook(xlsx))
                        statuses = Enumerable.Range(4, 3).Select(row => book.Worksheet(1).Cell(row, 7).GetString()).ToArray();
            };

            var error = await Record.ExceptionAsync(() => Upload(site, incoming).UploadTRMAsync(CancellationToken.None, progress));
            // Mono: Process.Start(папка) бросает Win32Exception раньше InvalidXlsxFileException
            Assert.True(error is InvalidXlsxFileException || error is Win32Exception, error?.ToString());
            // Both D-1 rows pass, and the docs-free d2.pdf row is marked as not found. One failed
            // row stops the whole upload.
            Assert.Equal(new[] { "Validated!", "Validated!", "Файл не найден" }, statuses);
            // Nothing is applied: the code is unchanged, D-1 keeps its single file, and no
            // document is created.
            Assert.Equal("IN-1", site.Fresh(incoming).Attributes["code"]);
            Assert.Single(site.Children(d1));
            Assert.Single(site.Host.Repository.Objects, o => o.Type == site.Doc);

            var noZip = site.Host.Add(site.Project.Id, site.Trm, new { code = "IN-2", type = "Входящий" });
            site.AddFile(noZip, "TRM-002.xlsx", site.Host.FileBody(site.Child(incoming, "TRM-001.xlsx"), "TRM-001.xlsx"));
            // A TRM with only a workbook fails earlier, with an error that mentions the missing
            // zip.
            var missing = await Assert.ThrowsAsync<FileIsMissingFromTRMException>(() => Upload(site, noZip).UploadTRMAsync(CancellationToken.None, new Progress()));
            Assert.Contains("zip", missing.Message);
        }
    }
}
