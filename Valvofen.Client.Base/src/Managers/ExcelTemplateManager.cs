/*
 * Finds an Excel template object in the repository by its name attribute and gives access to its
 * file. Find runs a remote search on the template type and name. FindAndGet loads the found
 * object, picks a child file object with an accepted Excel extension and opens that file through
 * the file provider. FindAndCreateCopy writes the file to disk and FindAndGetCopy returns an
 * in-memory copy; both build on FindAndGet. A missing template or a missing file raises its own
 * exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.Constants;
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.Base.Loaders;
using Valvofen.Client.Base.Utils;

namespace Valvofen.Client.Base.Managers
{
    public class ExcelTemplateManager
    {
        private readonly ISearchService _search;
        private readonly IObjectsRepository _repository;
        private readonly IFileProvider _fileProvider;

        public ExcelTemplateManager(ISearchService search, IObjectsRepository repository, IFileProvider fileProvider = null)
        {
            _search = search;
            _repository = repository;
            _fileProvider = fileProvider;
        }

        public async Task<Guid> Find(string templateName)
        {
            var templateType = _repository.GetType(TypeNames.VALVOFEN_EXCEL_TEMPLATE);
            var query = _search.GetObjectQueryBuilder()
                .Must(ObjectFields.TypeId.Be(templateType.Id))
                .Must(AttributeFields.String(AttributeNames.NAME).Be(templateName));

            var loader = new SearchResultLoader(_search);
            // Only the first remote match is used; any other templates with the same name are
            // ignored.
            var result = (await loader.Search(query, SearchResultKind.Remote)).FirstOrDefault();

            if (result.Equals(new Guid()))
                throw new ExcelTemplateNotFoundException(templateName);

            return result;
        }

        public async Task<Info> FindAndGet(string templateName)
        {
            var templateId = await Find(templateName);
            var dataObjectLoader = new DataObjectLoader(_repository);
            var templateObj = await dataObjectLoader.Load(new[] { templateId });
            var templateDocument = templateObj.First();

            // Keeps only children of type "File" whose current snapshot has at least one file with
            // an extension listed in Util.AvailableExcelExt. Only the first file of each snapshot
            // is checked.
            var fileObjects = await dataObjectLoader.Load(templateDocument.Children, f =>
            {
                var firstFile = f.ActualFileSnapshot.Files.FirstOrDefault();
                return "File".Equals(f.Type.Name) && firstFile != null && Util.AvailableExcelExt.Contains(Path.GetExtension(firstFile.Name));
            });

            var fileObject = fileObjects.FirstOrDefault();

            if (fileObject == null)
                throw new ExcelTemplateFileNotFoundException(templateName);

            var file = fileObject.ActualFileSnapshot.Files.First();

            // The opened stream goes to the caller inside Info, and the caller must dispose it.
            return new Info(_fileProvider.OpenRead(file), templateDocument);
        }

        public async Task FindAndCreateCopy(string templateName, string copyFileName)
        {
            var result = await FindAndGet(templateName);
            
            using var outStream = File.Create(copyFileName);
            using var srcStream = result.Stream;
            // CopyToAsync reads from the current position, so the stream is rewound to copy the
            // whole file.
            srcStream.Seek(0, SeekOrigin.Begin);
            await srcStream.CopyToAsync(outStream);
        }

        /// <summary>
        /// Find template in repository, copy and return copy with stream position set to start.
        /// </summary>
        /// <param name="templateName"></param>
        /// <returns></returns>
        public async Task<Info> FindAndGetCopy(string templateName)
        {
            var result = await FindAndGet(templateName);
            // The source stream is disposed when this method returns. The returned Info therefore
            // holds the memory copy, rewound to position 0.
            using var stream = result.Stream;

            stream.Seek(0, SeekOrigin.Begin);
            var streamCopy = new MemoryStream();
            await stream.CopyToAsync(streamCopy);
            streamCopy.Seek(0, SeekOrigin.Begin);

            return result.ChangeStream(streamCopy);
        }

        /// <summary>
        /// Pairs a template object with a stream of its file. ChangeStream returns a new instance
        /// with the same template and leaves this one unchanged.
        /// </summary>
        public class Info
        {
            public Stream Stream { get; }
            public IDataObject Template { get; }

            public Info(Stream stream, IDataObject template)
            {
                Stream = stream;
                Template = template;
            }

            public Info ChangeStream(Stream stream) => new Info(stream, Template);
        }
    }
}
