/*
 * Builds a PDF copy of the selected document's source file, with the document's comments written
 * into it, and attaches that copy as a child file object. The service is built around one selected
 * document and a per-instance temporary folder. The export method copies the source file into that
 * folder and reads each comment's XML annotation. Graphic comments are drawn onto the page and
 * text comments become PDF note annotations. It then stages either a new file snapshot or a new
 * child object through the modifier and applies it. On any exception the staged changes are
 * cleared and the exception is rethrown.
 */
using Ascon.Pilot.SDK;
using Valvofen.Client.Base;
using Valvofen.Client.Base.Args;
using Valvofen.Client.Base.Loaders;
using Valvofen.Client.Base.Utils;
using Valvofen.Client.CRS.Models.Xml;
using Valvofen.Client.CRS.Properties;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using XColor = PdfSharp.Drawing.XColor;
using XGraphics = PdfSharp.Drawing.XGraphics;
using XPoint = PdfSharp.Drawing.XPoint;
using XRect = PdfSharp.Drawing.XRect;
using XSize = PdfSharp.Drawing.XSize;

namespace Valvofen.Client.CRS.Services
{
    public class ExportCommentsToPDFService
    {
        /// <summary>
        /// Scales stored annotation positions before they are used as PDF coordinates: a stored X
        /// of 400 and Y of 100 become 300 and 75.
        /// </summary>
        private const double CORRECTION_FACTOR = 0.75;
        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly IFileProvider _fileProvider;
        private readonly IDataObject _selectedDocument;
        /// <summary>
        /// Each instance gets its own folder under the system temp path via a fresh GUID, so
        /// concurrent exports do not overwrite each other's CRS-*.pdf files; the folder is only
        /// created when an export runs.
        /// </summary>
        private readonly string _tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        private const string CRS_FILE_PREFIX = "CRS-";
        private const string CREATE_FILE_SNAPSHOT_REASON = "ExportCommentsToPDF";

        public ExportCommentsToPDFService(IObjectsRepository repository,
                                          IObjectModifier modifier,
                                          IFileProvider fileProvider,
                                          IDataObject selectedDocument)
        {
            _repository = repository;
            _modifier = modifier;
            _selectedDocument = selectedDocument;
            _fileProvider = fileProvider;
        }

        /// <summary>
        /// Removes the temporary folder and its working PDF when the object is finalized; a failure
        /// is only logged, since an exception must not escape a finalizer.
        /// </summary>
        ~ExportCommentsToPDFService()
        {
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

        public async Task ExportCommentsToPDFAsync(CancellationToken token, IProgress<ProgressReportArgs> progress)
        {
            try
            {
                // Получить исходный файл
                progress.Report(new ProgressReportArgs { Text = "Получение исходного файла" });
                // Source files are found through SourceFiles relations; if none load, First below
                // throws and the catch block rolls back.
                var sourceFileIds = _selectedDocument.Relations
                    .Where(rw => rw.Type == ObjectRelationType.SourceFiles)
                    .Select(rs => rs.TargetId);

                var objectLoader = new DataObjectLoader(_repository);
                // Only the first file of the current snapshot of the first loaded source object is
                // exported.
                var file = (await objectLoader.Load(sourceFileIds)).First().ActualFileSnapshot.Files.First();

                // Записать исходный файл во временную папку
                var pdfCrsFileName = $"{CRS_FILE_PREFIX}{_selectedDocument.Attributes["code"]}.pdf";
                // The resulting name, e.g. CRS-A-17.pdf for code A-17, is also the key used later
                // to find an already attached copy, so both places must produce it the same way.
                pdfCrsFileName = Util.ReplaceFileNameInvalidChars(pdfCrsFileName);
                var pdfFilePath = Path.Combine(_tempFolder, pdfCrsFileName);
                token.ThrowIfCancellationRequested();

                Directory.CreateDirectory(_tempFolder);
                using (var sourceFileStream = _fileProvider.OpenRead(file))
                using (var fileStream = File.Create(pdfFilePath))
                {
                    token.ThrowIfCancellationRequested();
                    // Rewinds the provider stream so the whole source is copied even if it was
                    // already read from.
                    sourceFileStream.Seek(0, SeekOrigin.Begin);
                    await sourceFileStream.CopyToAsync(fileStream);
                }
                token.ThrowIfCancellationRequested();

                // Все комментарии к документу
                progress.Report(new ProgressReportArgs { Text = "Получение комментариев" });
                // Comments live under the first child of type doc_remarksFolder; without such a
                // folder the unmodified copy is still attached below.
                var remarksAndIssuesFolder = (await objectLoader.Load(_selectedDocument.Children,
                    child => "doc_remarksFolder".Equals(child.Type.Name)))
                    .FirstOrDefault();

                if (remarksAndIssuesFolder != null)
                {
                    // Открыть pdf файл
                    var pdfDocument = PdfReader.Open(pdfFilePath);

                    // Все комментарии из папки замечаний
                    var comments = await objectLoader.Load(remarksAndIssuesFolder.Children);

                    // One serializer is created and reused for every comment's annotation
                    // attribute.
                    var serializer = new XmlSerializer(typeof(AnnotationXml));

                    var remarkColor = XColor.FromArgb(139, 94, 179, 255);
                    var issueColor = XColor.FromArgb(37, 255, 249, 186);

                    // Graphics objects are cached by page number so all comments on one page draw
                    // through the same XGraphics instead of opening a new one each time.
                    var xGraphics = new Dictionary<int, XGraphics>();
                    var timeZone = TimeZone.CurrentTimeZone;

                    progress.Report(new ProgressReportArgs { IsIndeterminate = false, Maximum = comments.Count, Value = 0, Text = "Подготовка к записи комментариев" });
                    for (var i = 0; i < comments.Count; i++)
                    {
                        token.ThrowIfCancellationRequested();
                        progress.Report(new ProgressReportArgs { Text = string.Format("Запись комментария {0}/{1}", i + 1, comments.Count) });

                        var comment = comments[i];
                        AnnotationContainerXml annotationContainer;

                        using (var stringReader = new StringReader((string)comment.Attributes["annotation"]))
                        {
                            var annotation = (AnnotationXml)serializer.Deserialize(stringReader);
                            annotationContainer = annotation.AnnotationContainer;
                        }

                        // PageNumber is used directly as the index into Pages, so it must be
                        // zero-based and within the document's page count.
                        var pdfPage = pdfDocument.Pages[annotationContainer.PageNumber];
                        // Each text note gets a fixed 20 by 20 box at the scaled position; for a
                        // position of (400, 100) the box starts at (300, 75).
                        var annotationRect = new XRect(new XPoint(CORRECTION_FACTOR * annotationContainer.PositionX, CORRECTION_FACTOR * annotationContainer.PositionY), new XSize(20, 20));

                        if (!xGraphics.TryGetValue(annotationContainer.PageNumber, out var gfx))
                        {
                            gfx = XGraphics.FromPdfPage(pdfPage);
                            xGraphics.Add(annotationContainer.PageNumber, gfx);
                        }

                        // Перевод координат из системы координат объекта annotationRect в систему координат страницы gfx
                        annotationRect = gfx.Transformer.WorldToDefaultPage(annotationRect);

                        // Any comment type other than doc_remark is treated as an issue, which
                        // adds an executor line, an optional deadline and a different icon and
                        // colour.
                        var isRemark = "doc_remark".Equals(comment.Type.Name);

                        token.ThrowIfCancellationRequested();
                        // Red-pencil comments carry a geometry path instead of text and are burned
                        // into the page content rather than added as PDF annotations.
                        if (AnnotationContainerXml.RED_PENCIL.Equals(annotationContainer.Kind)) // Графический комментарий
                        {
                            progress.Report(new ProgressReportArgs { Text = string.Format("Запись комментария {0}/{1}; Графический комментарий", i + 1, comments.Count) });
                            var drawingVisual = new DrawingVisual();
                            using (var drawingContext = drawingVisual.RenderOpen())
                            {
                                // The path is stroked with a 3-pixel pen in the stored colour and
                                // no fill, so its coordinates are taken as pixels of the bitmap
                                // below.
                                var geometry = Geometry.Parse(annotationContainer.DataObject.Geometry);
                                var brush = new SolidColorBrush(annotationContainer.DataObject.ColorObject);
                                drawingContext.DrawGeometry(null, new Pen(brush, 3), geometry);
                            }

                            // The bitmap covers the whole page at 96 DPI; for an 8.27 by 11.69
                            // inch page this gives 793 by 1122 pixels, transparent outside the
                            // stroke.
                            var renderBitmap = new RenderTargetBitmap((int)(pdfPage.Width.Inch * 96), (int)(pdfPage.Height.Inch * 96), 96, 96, PixelFormats.Pbgra32);
                            renderBitmap.Render(drawingVisual);
                            var pngImage = new PngBitmapEncoder();
                            pngImage.Frames.Add(BitmapFrame.Create(renderBitmap));
                            token.ThrowIfCancellationRequested();
                            var imgStream = new MemoryStream();
                            pngImage.Save(imgStream);

                            // The image is stretched over the full page in 72-per-inch units, 595
                            // by 841 for the same page, so the drawing lines up with the page.
                            var heightInDots = (int)(pdfPage.Height.Inch * 72);
                            var widthInDots = (int)(pdfPage.Width.Inch * 72);
                            gfx.DrawImage(PdfSharp.Drawing.XImage.FromStream(imgStream), 0, 0, widthInDots, heightInDots);
                        }
                        else // Текстовый комментарий
                        {
                            progress.Report(new ProgressReportArgs { Text = string.Format("Запись комментария {0}/{1}; Текстовый комментарий", i + 1, comments.Count) });
                            // The creator's name becomes the note title and the comment's display
                            // name its text.
                            var pdfAnnotation = new PdfTextAnnotation
                            {
                                Title = comment.Creator.DisplayName,
                                Contents = comment.DisplayName
                            };

                            if (!isRemark)
                            {
                                // The first entry of the executor attribute is taken as an
                                // organisation unit id; the unit's person and title are prefixed
                                // as "Name (Title)" followed by a blank line.
                                var organisationUnit = _repository.GetOrganisationUnit(((int[])comment.Attributes["executor"])[0]);
                                var person = _repository.GetPerson(organisationUnit.Person());
                                pdfAnnotation.Contents = $"{person.DisplayName} ({organisationUnit.Title})\n\n" + pdfAnnotation.Contents;

                                // The deadline is appended only when the attribute exists and is
                                // converted from UTC-style storage to the machine's local time.
                                if (comment.Attributes.TryGetValue("deadlineDate", out var date))
                                {
                                    pdfAnnotation.Contents += $"\n\n{Resources.Annotation_Issue_DeadlineDate_Header}: {timeZone.ToLocalTime((DateTime)date)}";
                                }
                            }

                            pdfAnnotation.Rectangle = new PdfRectangle(annotationRect);
                            pdfAnnotation.Icon = isRemark ? PdfTextAnnotationIcon.Note : PdfTextAnnotationIcon.Comment;
                            pdfAnnotation.Color = isRemark ? remarkColor : issueColor;
                            // The /M entry is filled with the comment's creation time in local
                            // time.
                            pdfAnnotation.Elements.SetDateTime("/M", timeZone.ToLocalTime(comment.Created));
                            pdfPage.Annotations.Add(pdfAnnotation);
                        }
                        progress.Report(new ProgressReportArgs { Value = i + 1 });
                    }

                    // The annotated document is saved over the same temporary path, so the file
                    // attached below includes the comments.
                    progress.Report(new ProgressReportArgs { IsIndeterminate = true, Text = "Сохранение pdf" });
                    pdfDocument.Save(pdfFilePath);
                    pdfDocument.Close();
                }

                token.ThrowIfCancellationRequested();

                progress.Report(new ProgressReportArgs { Text = "Проверка наличия файла" });
                // Looks for a child File object whose current first file has the CRS name; a match
                // means an earlier export exists and is updated rather than duplicated.
                var pdfFileToAttach = (await objectLoader.Load(_selectedDocument.Children,
                    f =>
                    {
                        var attachedFile = f.ActualFileSnapshot.Files.FirstOrDefault();
                        return "File".Equals(f.Type.Name) &&
                               attachedFile != null && attachedFile.Name.Equals(pdfCrsFileName);
                    })).FirstOrDefault();

                // One timestamp is used for all three file dates so they stay identical.
                var now = DateTime.UtcNow;
                token.ThrowIfCancellationRequested();
                if (pdfFileToAttach != null)
                {
                    progress.Report(new ProgressReportArgs { Text = "Обновление pdf файла с комментариями" });
                    var existingFile = pdfFileToAttach.ActualFileSnapshot.Files.First();
                    // A new snapshot replaces the existing file under its existing name, keeping
                    // the object and its history.
                    _modifier.Edit(pdfFileToAttach)
                        .CreateFileSnapshot(CREATE_FILE_SNAPSHOT_REASON)
                         .AddOrReplaceFile(existingFile.Name, File.OpenRead(pdfFilePath), existingFile, now, now, now);
                }
                else
                {
                    progress.Report(new ProgressReportArgs { Text = "Загрузка pdf файла с комментариями" });
                    var fileType = _repository.GetType("File");
                    // Otherwise a new File object is created under the selected document with the
                    // CRS name as title and file name.
                    _modifier.Create(_selectedDocument, fileType)
                        .SetAttribute("$Title", pdfCrsFileName)
                        .AddFile(pdfCrsFileName, File.OpenRead(pdfFilePath), now, now, now);
                }
                token.ThrowIfCancellationRequested();

                progress.Report(new ProgressReportArgs { Text = "Сохранение изменений" });
                // Edits are only staged until Apply; a failure or cancellation before this point
                // leaves the repository unchanged.
                _modifier.Apply();
            }
            catch (Exception)
            {
                progress.Report(new ProgressReportArgs { Text = "Откат изменений" });
                // Clear drops whatever edits were staged so far, and rethrowing lets the caller
                // see the original error or cancellation.
                _modifier.Clear();
                throw;
            }
        }
    }
}
