/*
 * Turns the file names in one spreadsheet row into paths beside the import workbook, checks them,
 * and then attaches them in the object repository according to the model's file placement mode.
 * GetFilesInformation runs first for a row and builds a FilesInfo. CreateDocumentFiles or
 * UpdateDocumentFiles then consume that FilesInfo. In Standard mode the files become File children
 * of the document, and a SourceFiles relation marks the source file. In the folder modes the files
 * go under a single linked Project_folder or under the selected project. Existing files are
 * matched by lower-cased display name and updated in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using ClosedXML.Excel;
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.Base.Loaders;
using Valvofen.Client.Base.Managers;
using Valvofen.Client.MassUploadDownloadDocuments.Enums;
using Valvofen.Client.MassUploadDownloadDocuments.Exceptions;
using Valvofen.Client.MassUploadDownloadDocuments.Models;
using Valvofen.Client.MassUploadDownloadDocuments.Properties;

namespace Valvofen.Client.MassUploadDownloadDocuments.Services
{
    /// <summary>
    /// Shared file handling for upload services; a subclass passes in the repository, modifier,
    /// parser, target project and import model, and calls the protected methods for each row.
    /// </summary>
    public abstract class MassDocumentUploadServiceBase
    {
        /// <summary>
        /// Reason string passed to every CreateFileSnapshot call made here, both for a document's
        /// view file and for updated file objects.
        /// </summary>
        private const string CREATE_FILE_SNAPSHOT_REASON = "Valvofen.Client.MassUploadDownloadDocuments";
        /// <summary>
        /// Object type used for every File object this class creates; it is looked up once in the
        /// constructor.
        /// </summary>
        private readonly IType _fileType;
        /// <summary>
        /// Base directory for every file name read from the sheet; it falls back to an empty string
        /// when Path.GetDirectoryName returns null, and Path.Combine then leaves names relative.
        /// </summary>
        private readonly string _directoryPath;

        protected readonly IObjectModifier ObjectModifier;
        protected readonly IObjectsRepository ObjectsRepository;
        protected readonly IAttributeFormatParser AttributeFormatParser;
        protected readonly IDataObject SelectedProject;
        protected readonly MassDocumentUploadModel Model;

        protected MassDocumentUploadServiceBase(
            IObjectsRepository objectsRepository,
            IObjectModifier objectModifier,
            IAttributeFormatParser attributeFormatParser,
            IDataObject selectedProject,
            MassDocumentUploadModel model)
        {
            ObjectsRepository = objectsRepository;
            ObjectModifier = objectModifier;
            AttributeFormatParser = attributeFormatParser;

            SelectedProject = selectedProject;
            Model = model;

            _fileType = ObjectsRepository.GetType("File");
            // For example, a FilePath of C:\import\list.xlsx gives C:\import, so a cell value
            // a.pdf resolves to C:\import\a.pdf.
            _directoryPath = Path.GetDirectoryName(Model.FilePath) ?? string.Empty;
        }

        /// <summary>
        /// Reads the source-file, view-file and files columns of one row, resolves each name
        /// against the workbook directory, and throws on the first missing, empty or (for the view
        /// file) wrongly typed file, which stops processing of that row.
        /// </summary>
        protected FilesInfo GetFilesInformation(ExcelImportManager importManager, IXLRow xlRow)
        {
            string sourceFilePath = null;
            string viewFilePath = null;
            var filesPaths = new List<string>();

            // GetMacroOrderIndex is treated as zero-based, with -1 when the column is absent,
            // while ClosedXML cells are one-based, hence the +1; index 2 reads column C.
            var sourceFileIndex = importManager.GetMacroOrderIndex(Constants.MacroSourceFile);
            // The source file is read only in Standard mode; in the folder modes SourceFile stays
            // null.
            if (Model.FilePlacementMode == FilePlacementModes.Standard && sourceFileIndex != -1)
            {
                var sourceFileName = xlRow.Cell(sourceFileIndex + 1).GetString();
                if (!string.IsNullOrWhiteSpace(sourceFileName))
                {
                    // The source path is not added to filesPaths, so Standard mode links it only
                    // if it also appears in the files column or, on update, already exists as a
                    // child of the document.
                    sourceFilePath = Path.Combine(_directoryPath, sourceFileName);

                    var fileInfo = new FileInfo(sourceFilePath);
                    if (!fileInfo.Exists)
                    {
                        throw new Exception(string.Format(Resources.MassDocumentUpload_Status_FileNotFound, sourceFileName));
                    }

                    if (fileInfo.Length <= 0)
                    {
                        throw new MissingFileBodyException(fileInfo.Name);
                    }
                }
            }

            var viewFileIndex = importManager.GetMacroOrderIndex(Constants.MacroViewFile);
            if (viewFileIndex != -1)
            {
                var viewFileName = xlRow.Cell(viewFileIndex + 1).GetString();
                if (!string.IsNullOrWhiteSpace(viewFileName))
                {
                    viewFilePath = Path.Combine(_directoryPath, viewFileName);

                    var info = new FileInfo(viewFilePath);
                    // The extension is checked before existence, so a missing file with a .docx
                    // name reports an unsuitable format rather than file-not-found.
                    if (!info.Extension.Equals(".xps", StringComparison.OrdinalIgnoreCase) &&
                        !info.Extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        throw new UnsuitableFileFormatException(info.Extension);
                    }

                    if (!info.Exists)
                    {
                        throw new Exception(string.Format(Resources.MassDocumentUpload_Status_FileNotFound, viewFileName));
                    }

                    if (info.Length <= 0)
                    {
                        throw new MissingFileBodyException(info.Name);
                    }
                }
            }

            var filesIndex = importManager.GetMacroOrderIndex(Constants.MacroFiles);
            if (filesIndex == -1)
            {
                // Without a files column, only the source and view paths are returned, with an
                // empty file list.
                return new FilesInfo(filesPaths, sourceFilePath, viewFilePath);
            }
            else
            {
                var filesName = xlRow.Cell(filesIndex + 1).GetString();

                var filesList = new string[0];
                if (!string.IsNullOrWhiteSpace(filesName))
                {
                    // Entries are separated by semicolons, trimmed, and blanks are dropped;
                    // "a.pdf; b.dwg;;" gives a.pdf and b.dwg.
                    filesList = filesName.Split(';').Select(f => f.Trim()).Where(f => f.Length > 0).ToArray();
                }

                // Duplicates are detected after ToLower, so "A.pdf;a.pdf" keeps only the first
                // path, although each duplicate is still checked on disk.
                var uniqueFileNames = new HashSet<string>();
                foreach (var file in filesList)
                {
                    var path = Path.Combine(_directoryPath, file);
                    var info = new FileInfo(path);
                    if (!info.Exists)
                    {
                        throw new Exception(string.Format(Resources.MassDocumentUpload_Status_FileNotFound, file));
                    }

                    if (info.Length <= 0)
                    {
                        throw new MissingFileBodyException(info.Name);
                    }

                    if (uniqueFileNames.Add(file.ToLower()))
                    {
                        filesPaths.Add(path);
                    }
                }
            }

            return new FilesInfo(filesPaths, sourceFilePath, viewFilePath);
        }

        /// <summary>
        /// Puts the view file into a new snapshot of the document, then places the files by mode;
        /// only Standard mode returns the file objects, and every other mode returns an empty list.
        /// </summary>
        protected async Task<IReadOnlyCollection<IDataObject>> UpdateDocumentFiles(
            DataObjectLoader objectLoader,
            IDataObject documentObject,
            FilesInfo filesInfo,
            CancellationToken token)
        {
            if (filesInfo.ViewFile != null)
            {
                var edit = ObjectModifier.Edit(documentObject);

                edit.CreateFileSnapshot(CREATE_FILE_SNAPSHOT_REASON)
                    .AddFile(filesInfo.ViewFile);
            }

            if (Model.FilePlacementMode == FilePlacementModes.Standard)
            {
                return await StandardUpdateDocumentFiles(objectLoader, documentObject, filesInfo, token);
            }

            if (Model.FilePlacementMode == FilePlacementModes.ToLinkedFolder)
            {
                await LinkedUpdateDocumentFiles(objectLoader, documentObject, filesInfo, token);
            }

            if (Model.FilePlacementMode == FilePlacementModes.ToProjectFolder)
            {
                await ProjectCreateOrUpdateDocumentFiles(objectLoader, filesInfo, token);
            }

            return new List<IDataObject>();
        }

        /// <summary>
        /// Updates an existing document: files whose names match current File children get a new
        /// content snapshot, other files become new children, and the SourceFiles relation is
        /// repointed if needed.
        /// </summary>
        private async Task<IReadOnlyCollection<IDataObject>> StandardUpdateDocumentFiles(
            DataObjectLoader objectLoader,
            IDataObject documentObject,
            FilesInfo filesInfo,
            CancellationToken token)
        {
            var filesDo = new List<IDataObject>();

            // Nothing is loaded when there is neither a source file nor any files; a source file
            // with an empty list still goes on to be looked up among the existing children.
            if (string.IsNullOrWhiteSpace(filesInfo.SourceFile))
            {
                if (filesInfo.Files == null || filesInfo.Files.Count == 0)
                {
                    return filesDo;
                }
            }

            var currentFiles = await objectLoader.Load(
                documentObject.Children,
                f => "File".Equals(f.Type.Name));

            var currentFilesDictionary = new Dictionary<string, IDataObject>();
            foreach (var file in currentFiles)
            {
                token.ThrowIfCancellationRequested();
                // The key is the lower-cased display name; if two children share a name, the later
                // one wins.
                currentFilesDictionary[file.DisplayName.ToLower()] = file;
            }

            Guid? sourceDataObjectId = null;
            foreach (var filePath in filesInfo.Files)
            {
                token.ThrowIfCancellationRequested();
                var fileInfo = new FileInfo(filePath);
                if (currentFilesDictionary.TryGetValue(fileInfo.Name.ToLower(), out var fileDataObject))
                {
                    UpdateFileObject(fileDataObject, fileInfo);
                }
                else
                {
                    fileDataObject = CreateNewFileObject(documentObject.Id, fileInfo);
                }

                filesDo.Add(fileDataObject);

                // The source file is recognised by its full path, ignoring case, among the paths
                // being uploaded.
                if (filePath.Equals(filesInfo.SourceFile, StringComparison.InvariantCultureIgnoreCase))
                {
                    sourceDataObjectId = fileDataObject.Id;
                }
            }

            if (string.IsNullOrWhiteSpace(filesInfo.SourceFile))
            {
                return filesDo;
            }

            var sourceFileName = Path.GetFileName(filesInfo.SourceFile);
            // If the source file was not in the upload list, an existing child with the same name
            // is accepted as the source.
            if (!sourceDataObjectId.HasValue && currentFilesDictionary.TryGetValue(sourceFileName.ToLower(), out var sourceDataObject))
            {
                sourceDataObjectId = sourceDataObject.Id;
            }

            if (!sourceDataObjectId.HasValue)
            {
                throw new Exception(string.Format(Resources.MassDocumentUpload_Status_SourceFileNotFound, sourceFileName));
            }

            token.ThrowIfCancellationRequested();
            // Only the first SourceFiles relation on the document is considered.
            var sourceFileRelation = documentObject.Relations.FirstOrDefault(f => f.Type == ObjectRelationType.SourceFiles);
            // If the relation already targets the chosen file object, nothing changes.
            if (sourceDataObjectId.Value.Equals(sourceFileRelation?.TargetId))
            {
                return filesDo;
            }

            // The old relation is removed before the new one is created.
            if (sourceFileRelation != null)
            {
                ObjectModifier.RemoveLink(documentObject, sourceFileRelation);
            }

            CreateNewSourceFileRelation(documentObject.Id, sourceDataObjectId.Value);
            return filesDo;
        }

        /// <summary>
        /// Requires exactly one ReferenceSource target of type Project_folder; it throws when there
        /// are none or more than one. The files are then created or updated inside that folder by
        /// name.
        /// </summary>
        private async Task LinkedUpdateDocumentFiles(
            DataObjectLoader objectLoader,
            IDataObject documentObject,
            FilesInfo filesInfo,
            CancellationToken token)
        {
            var objects = await objectLoader.Load(
                documentObject.Relations
                    .Where(rw => rw.Type == ObjectRelationType.ReferenceSource)
                    .Select(rs => rs.TargetId),
                f => f.Type.Name.Equals("Project_folder"));

            if (objects.Count == 0)
            {
                throw new Exception(Resources.MassDocumentUpload_Status_LinkedStorageFolderNotFound);
            }

            if (objects.Count > 1)
            {
                throw new Exception(Resources.MassDocumentUpload_Status_MultipleLinksToStorageFolders);
            }

            var projectFolder = objects[0];
            var projectFolderFilesDictionary = (await objectLoader.Load(
                projectFolder.Children,
                f => f.Type.Name.Equals("File")))
                .ToDictionary(ks => ks.DisplayName.ToLower());

            foreach (var filePath in filesInfo.Files)
            {
                token.ThrowIfCancellationRequested();
                var fileInfo = new FileInfo(filePath);
                if (projectFolderFilesDictionary.TryGetValue(fileInfo.Name.ToLower(), out var fileDataObject))
                {
                    UpdateFileObject(fileDataObject, fileInfo);
                }
                else
                {
                    fileDataObject = CreateNewFileObject(projectFolder.Id, fileInfo);
                    // The new object is registered so that a repeated name later in the list
                    // updates it instead of creating a second one.
                    projectFolderFilesDictionary.Add(fileInfo.Name.ToLower(), fileDataObject);
                }
            }
        }

        /// <summary>
        /// Used for a newly created document: the view file is added straight to the document
        /// without a new snapshot. ToLinkedFolder has no branch here, so in that mode only the view
        /// file is attached.
        /// </summary>
        protected async Task<IReadOnlyCollection<IDataObject>> CreateDocumentFiles(
            DataObjectLoader objectLoader,
            IDataObject documentObject,
            FilesInfo filesInfo,
            CancellationToken token)
        {
            if (filesInfo.ViewFile != null)
            {
                ObjectModifier.Edit(documentObject).AddFile(filesInfo.ViewFile);
            }

            if (Model.FilePlacementMode == FilePlacementModes.Standard)
            {
                return StandardCreateDocumentFiles(documentObject, filesInfo, token);
            }

            if (Model.FilePlacementMode == FilePlacementModes.ToProjectFolder)
            {
                await ProjectCreateOrUpdateDocumentFiles(objectLoader, filesInfo, token);
            }

            return new List<IDataObject>();
        }

        /// <summary>
        /// Creates a new File child for every path without looking for existing children. The
        /// source file must be among the uploaded paths, otherwise it throws, even when the list is
        /// empty.
        /// </summary>
        private IReadOnlyCollection<IDataObject> StandardCreateDocumentFiles(
            IDataObject documentObject, 
            FilesInfo filesInfo, 
            CancellationToken token)
        {
            var list = new List<IDataObject>();
            Guid? sourceDataObjectId = null;
            foreach (var filePath in filesInfo.Files)
            {
                token.ThrowIfCancellationRequested();
                var fileDataObject = CreateNewFileObject(documentObject.Id, filePath);

                list.Add(fileDataObject);

                if (filePath.Equals(filesInfo.SourceFile, StringComparison.InvariantCultureIgnoreCase))
                {
                    sourceDataObjectId = fileDataObject.Id;
                }
            }

            if (string.IsNullOrWhiteSpace(filesInfo.SourceFile))
            {
                return list;
            }

            if (!sourceDataObjectId.HasValue)
            {
                throw new Exception(string.Format(Resources.MassDocumentUpload_Status_SourceFileNotFound, Path.GetFileName(filesInfo.SourceFile)));
            }

            token.ThrowIfCancellationRequested();

            CreateNewSourceFileRelation(documentObject.Id, sourceDataObjectId.Value);
            return list;
        }

        /// <summary>
        /// Places files directly under the selected project, which is reloaded by Id; the first
        /// loaded object is used, and files are matched by lower-cased name as in the linked-folder
        /// case.
        /// </summary>
        private async Task ProjectCreateOrUpdateDocumentFiles(
            DataObjectLoader objectLoader,
            FilesInfo filesInfo,
            CancellationToken token)
        {
            var project = (await objectLoader.Load(SelectedProject.Id)).First();
            var projectFilesDictionary = (await objectLoader.Load(
                    project.Children,
                    f => f.Type.Name.Equals("File")))
                .ToDictionary(ks => ks.DisplayName.ToLower());

            foreach (var filePath in filesInfo.Files)
            {
                token.ThrowIfCancellationRequested();
                var fileInfo = new FileInfo(filePath);
                if (projectFilesDictionary.TryGetValue(fileInfo.Name.ToLower(), out var fileDataObject))
                {
                    UpdateFileObject(fileDataObject, fileInfo);
                }
                else
                {
                    fileDataObject = CreateNewFileObject(SelectedProject.Id, fileInfo);
                    projectFilesDictionary.Add(fileInfo.Name.ToLower(), fileDataObject);
                }
            }
        }

        /// <summary>
        /// Replaces the first file of the object's current snapshot with the local file's content
        /// and timestamps, keeping the stored file name; First throws if that snapshot holds no
        /// files.
        /// </summary>
        private void UpdateFileObject(IDataObject fileDataObject, FileInfo fileInfo)
        {
            var file = fileDataObject.ActualFileSnapshot.Files.First();

            var edit = ObjectModifier.Edit(fileDataObject);

            edit.CreateFileSnapshot(CREATE_FILE_SNAPSHOT_REASON)
                .AddOrReplaceFile(
                    file.Name,
                    fileInfo.OpenRead(),
                    file,
                    fileInfo.CreationTimeUtc,
                    fileInfo.LastAccessTimeUtc,
                    fileInfo.LastWriteTimeUtc);
        }

        private IDataObject CreateNewFileObject(Guid documentId, string filePath)
        {
            return CreateNewFileObject(documentId, new FileInfo(filePath));
        }

        /// <summary>
        /// Creates a File object under the given parent (document, folder or project), titles it
        /// with the file name, and returns the new DataObject so its Id can be used for the source
        /// relation.
        /// </summary>
        private IDataObject CreateNewFileObject(Guid documentId, FileInfo fileInfo)
        {
            var editFile = ObjectModifier.Create(documentId, _fileType);

            return editFile.SetAttribute("$Title", fileInfo.Name)
                 .AddFile(fileInfo.Name,
                    fileInfo.OpenRead(),
                    fileInfo.CreationTimeUtc,
                    fileInfo.LastAccessTimeUtc,
                    fileInfo.LastWriteTimeUtc)
                 .DataObject;
        }

        /// <summary>
        /// Builds a pair of SourceFiles relations that share one new Id, one targeting the document
        /// and the other the source file object, and passes both to CreateLink.
        /// </summary>
        private void CreateNewSourceFileRelation(Guid documentId, Guid sourceFileId)
        {
            var guid = Guid.NewGuid();

            ObjectModifier.CreateLink(
                new Relation
                {
                    Id = guid,
                    Type = ObjectRelationType.SourceFiles,
                    TargetId = documentId,
                },
                new Relation
                {
                    Id = guid,
                    Type = ObjectRelationType.SourceFiles,
                    TargetId = sourceFileId,
                });
        }

        /// <summary>
        /// Result of GetFilesInformation: Files holds de-duplicated full paths; SourceFile and
        /// ViewFile are full paths, or null when their column is absent or blank, and SourceFile is
        /// also null outside Standard mode.
        /// </summary>
        protected struct FilesInfo
        {
            public IReadOnlyList<string> Files { get; }

            public string SourceFile { get; }

            public string ViewFile { get; }

            public FilesInfo(IReadOnlyList<string> files, string sourceFile, string viewFile)
            {
                SourceFile = sourceFile;
                Files = files;
                ViewFile = viewFile;
            }
        }
    }
}
