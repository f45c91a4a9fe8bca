/*
 * Builds an .eml email for the selected TRM object and opens the folder that holds it. It loads
 * the TRM's file children and picks an email template: first one linked to the referenced company,
 * otherwise the general template found by search. The template is parsed with MimeKit, the
 * recipient is set, macros in the subject and text parts are filled from the TRM's attributes, and
 * each file is attached. The message is written to a temp folder whose path is fixed per instance,
 * and the finalizer removes that folder. The token is checked between stages, and a progress text
 * is reported before each one.
 */
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.Args;
using Valvofen.Client.Base.Loaders;
using Valvofen.Client.Base.Managers;
using Valvofen.Client.Base.Utils;
using Valvofen.Client.TRM.Exceptions;
using MimeKit;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Valvofen.Client.TRM.Services
{
    /// <summary>
    /// Сервис отправляет ТРМ по электронной почте.
    /// </summary>
    public class SendTRMService
    {
        /// <summary>
        /// Название общего шаблона письма.
        /// </summary>
        private const string GENERAL_TEMPLATE_NAME = "EMail TRM Template";

        /// <summary>
        /// Репозиторий.
        /// </summary>
        private readonly IObjectsRepository _repository;

        /// <summary>
        /// Файловый провайдер.
        /// </summary>
        private readonly IFileProvider _fileProvider;

        /// <summary>
        /// Сервис поиска.
        /// </summary>
        private readonly ISearchService _searchService;

        /// <summary>
        /// ТРМ.
        /// </summary>
        private readonly IDataObject _selectedTRM;

        /// <summary>
        /// Созданная папка в системе.
        /// </summary>
        private readonly string _tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="repository">Репозиторий.</param>
        /// <param name="fileProvider">Файловый провайдер.</param>
        /// <param name="searchService">Сервис поиска.</param>
        /// <param name="selectedTRM">ТРМ.</param>
        public SendTRMService(IObjectsRepository repository, IFileProvider fileProvider, ISearchService searchService, IDataObject selectedTRM)
        {
            // Dependencies are stored as given, without null checks.
            _repository = repository;
            _fileProvider = fileProvider;
            _searchService = searchService;
            _selectedTRM = selectedTRM;
        }

        /// <summary>
        /// Deletes the whole temp folder, including the .eml, once the instance is finalized.
        /// Errors are swallowed so that no exception escapes the finalizer.
        /// </summary>
        ~SendTRMService()
        {
            try
            {
                // The folder exists only if SendTRMAsync reached the save step, so the check skips
                // instances that were cancelled or failed earlier.
                if (Directory.Exists(_tempFolder))
                    Directory.Delete(_tempFolder, true);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Отправляет ТРМ по электронной почте.
        /// </summary>
        /// <param name="token">Токен.</param>
        /// <param name="progress">Запрос обратной связи.</param>
        public async Task SendTRMAsync(CancellationToken token, IProgress<ProgressReportArgs> progress)
        {
            //Загружаем объекты связанных файлов.
            progress.Report(new ProgressReportArgs { Text = "Получение метаданных связанных файлов" });
            var objectLoader = new DataObjectLoader(_repository);
            // Only children of type "File" whose actual snapshot holds at least one file are kept.
            // These become the attachments.
            var relatedObjects = await objectLoader.Load(_selectedTRM.Children, f => "File".Equals(f.Type.Name) && f.ActualFileSnapshot.Files.FirstOrDefault() != null);
            token.ThrowIfCancellationRequested();

            //Формирование пути к файлу электронной почты.
            if (!_selectedTRM.Attributes.TryGetValue("code", out var code))
                code = Guid.NewGuid();

            // A TRM without a "code" attribute gets a fresh Guid as the file name. Characters that
            // are invalid in file names are replaced only after ".eml" is appended.
            var emlPath = Path.Combine(_tempFolder, Util.ReplaceFileNameInvalidChars($"{code}.eml"));

            //Формирование файла электронной почты.
            progress.Report(new ProgressReportArgs { Text = "Создание файла электронной почты" });
            // The template stream and the parsed message are both disposed once the file is
            // written.
            using (var emlTemplate = await GetEmlTemplate(objectLoader))
            using (var mimeMessage = await MimeMessage.LoadAsync(emlTemplate, token))
            {
                //Установка получателя.
                if (!_selectedTRM.Attributes.TryGetValue("name_of_recipient", out var name))
                    name = string.Empty;
                // The recipient address is required: if it is missing, the exception carries that
                // attribute's display title. A missing name falls back to an empty string. Both
                // values are cast to string.
                if (!_selectedTRM.Attributes.TryGetValue("recipient_email", out var email))
                    throw new AttributeIsEmptyException(_selectedTRM.Type.Attributes.First(f => "recipient_email".Equals(f.Name)).Title);
                progress.Report(new ProgressReportArgs { Text = "Установка отправителя" });
                mimeMessage.To.Add(new MailboxAddress((string)name, (string)email));

                //Подстановка макросов в тему письма.
                var textMacroManager = new TextMacroManager(_repository, true);
                // Order matters here: collect the macro names from the text, read their values
                // from the TRM, then build the substituted text. A blank subject skips all three
                // steps.
                if (!string.IsNullOrWhiteSpace(mimeMessage.Subject))
                {
                    progress.Report(new ProgressReportArgs { Text = "Установка темы письма" });
                    textMacroManager.AddMacrosFromText(mimeMessage.Subject, token);
                    await textMacroManager.ExtractsValueOfMacrosFromObject(_selectedTRM, token);
                    mimeMessage.Subject = textMacroManager.Build(mimeMessage.Subject, token);
                    textMacroManager.Reset();
                }

                //Формирование текста письма.
                progress.Report(new ProgressReportArgs { Text = "Формирование текста письма" });
                // A single text body is wrapped in a Multipart so that attachments can sit beside
                // it, and it then goes through the macro branch below.
                if (mimeMessage.Body is TextPart) mimeMessage.Body = new Multipart { mimeMessage.Body };
                if (mimeMessage.Body is Multipart multipart)
                {
                    // Macros from every text part are collected first and their values are read
                    // once, then each part is rebuilt with the same values.
                    var textParts = new List<TextPart>();

                    //Подстановка макросов в текст письма.
                    ExtractTextPartsFromEmlBody(textMacroManager, multipart, textParts, token);
                    await textMacroManager.ExtractsValueOfMacrosFromObject(_selectedTRM, token);
                    foreach (var textPart in textParts)
                        textPart.Text = textMacroManager.Build(textPart.Text, token);
                }
                else
                {
                    // Any other body kind is replaced by an empty Multipart, so its content is
                    // dropped before attachments are added.
                    multipart = new Multipart();
                    mimeMessage.Body = multipart;
                }

                //Добавление вложений.
                progress.Report(new ProgressReportArgs { Text = "Добавление вложений" });
                foreach (var file in relatedObjects)
                {
                    token.ThrowIfCancellationRequested();
                    var fileMetadata = file.ActualFileSnapshot.Files.First();
                    progress.Report(new ProgressReportArgs { Text = "Добавление вложения: " + fileMetadata.Name });
                    var ext = Path.GetExtension(fileMetadata.Name);
                    // The MIME subtype is the extension without its dot: "act.pdf" gives
                    // application/pdf. A name with no extension gives application/octet-stream.
                    // The file stream is opened here and handed to the message content.
                    multipart.Add(new MimePart("application", string.IsNullOrEmpty(ext) ? "octet-stream" : ext.Substring(1))
                    {
                        Content = new MimeContent(_fileProvider.OpenRead(fileMetadata), MimeKit.ContentEncoding.Default),
                        ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                        ContentTransferEncoding = ContentEncoding.Base64,
                        FileName = fileMetadata.Name
                    });
                }
                // This is the last cancellation point before anything touches the disk.
                token.ThrowIfCancellationRequested();

                //Сохранение письма.
                progress.Report(new ProgressReportArgs { Text = "Сохранение" });
                // The folder is created only at save time, so a cancelled or failed run leaves
                // nothing behind.
                Directory.CreateDirectory(_tempFolder);
                await mimeMessage.WriteToAsync(emlPath, token);
            }

            //Открытие папки с файлом.
            progress.Report(new ProgressReportArgs { Text = "Открытие папки с файлом: " + emlPath });
            // The folder path, not the .eml itself, is passed to Process.Start.
            Process.Start(_tempFolder);
        }


        /// <summary>
        /// Получает шаблон.
        /// </summary>
        /// <param name="objectLoader">Загрузчик объектов.</param>
        private async Task<Stream> GetEmlTemplate(DataObjectLoader objectLoader)
        {
            //Ищем шаблон который указан в компании.
            if (_selectedTRM.Attributes.TryGetValue("ref_to_company", out var objectsRaw))
            {
                // "ref_to_company" is read as an array of Guid strings, and only the first loaded
                // company is used. A malformed entry makes Guid.Parse throw.
                var company = (await objectLoader.Load(((string[])objectsRaw).Select(Guid.Parse))).FirstOrDefault();
                if (company != null)
                {
                    // Company templates are looked for among the targets of the company's
                    // relations. The first one of type "valvofen_email_template" wins.
                    var templates = await objectLoader.Load(company.Relations.Select(rs => rs.TargetId),
                            f => "valvofen_email_template".Equals(f.Type.Name));

                    if (templates.Count > 0)
                        return await GetEmlTemplateStream(objectLoader, templates.First());
                }
            }

            //Ищем общий шаблон.
            var templateId = await FindGeneralTemplate();
            var template = (await objectLoader.Load(templateId)).FirstOrDefault();
            // The search can return an id whose object then fails to load. That case raises the
            // same not-found exception.
            if (template == null)
                throw new EMailTemplateNotFoundException();
            return await GetEmlTemplateStream(objectLoader, template);
        }

        /// <summary>
        /// Получает поток шаблона.
        /// </summary>
        /// <param name="objectLoader">Загрузчик объектов.</param>
        /// <param name="template">Шаблон.</param>
        private async Task<Stream> GetEmlTemplateStream(DataObjectLoader objectLoader, IDataObject template)
        {
            //Поиск файла.
            var fileObject = (await objectLoader.Load(template.Children,
                                f => "File".Equals(f.Type.Name) && f.ActualFileSnapshot.Files.FirstOrDefault() != null)).FirstOrDefault();
            if (fileObject == null)
                throw new EMailTemplateFileNotFoundException();
            var file = fileObject.ActualFileSnapshot.Files.First();
            // The caller owns the returned stream and must dispose it. SendTRMAsync does this
            // through its using block.
            return _fileProvider.OpenRead(file);
        }

        /// <summary>
        /// Ищет общий шаблон.
        /// </summary>
        /// <returns>Идентификатор шаблона.</returns>
        private async Task<Guid> FindGeneralTemplate()
        {
            // Searches remotely for objects of the template type whose "name" attribute equals
            // GENERAL_TEMPLATE_NAME and takes the first id found.
            var type = _repository.GetType("valvofen_email_template");
            var builder = _searchService.GetObjectQueryBuilder()
                                        .Must(ObjectFields.TypeId.Be(type.Id))
                                        .Must(AttributeFields.String("name").Be(GENERAL_TEMPLATE_NAME));
            var templateId = (await new SearchResultLoader(_searchService).Search(builder, SearchResultKind.Remote)).FirstOrDefault();
            // An empty result comes back as an empty Guid, which is turned into the not-found
            // exception.
            if (templateId.Equals(default(Guid)))
                throw new EMailTemplateNotFoundException();
            return templateId;
        }

        /// <summary>
        /// Получает все текстовые части из тела МИМЕ сообщения.
        /// </summary>
        /// <param name="textMacroManager">Менеджер текстовых макросов.</param>
        /// <param name="multipart">Multipart тело МИМЕ сообщения.</param>
        /// <param name="parts">Коллекция в которую будут добавлены извлечённые текстовые части.</param>
        /// <param name="cancellationToken">Токен, с помощью которого можно завершить выполнение операции.</param>
        private static void ExtractTextPartsFromEmlBody(TextMacroManager textMacroManager, Multipart multipart, ICollection<TextPart> parts, CancellationToken cancellationToken)
        {
            // A depth-first recursive walk reaches text parts inside nested multiparts. For
            // example, both the plain and HTML versions under an alternative multipart are
            // collected. Non-text leaf parts are skipped.
            foreach (var mimeEntity in multipart)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (mimeEntity is TextPart part)
                {
                    parts.Add(part);
                    // Each part is added to the list and its macros are registered in the same
                    // pass. That way, one later value lookup covers every part.
                    textMacroManager.AddMacrosFromText(part.Text, cancellationToken);
                }

                else if (mimeEntity is Multipart multipartEntity)
                    ExtractTextPartsFromEmlBody(textMacroManager, multipartEntity, parts, cancellationToken);
            }
        }
    }
}
