/*
 * Adds toolbar buttons and context-menu items to the Pilot objects view for mass uploading and
 * downloading documents, and runs the matching operation when one is clicked. Items appear only
 * when a license is captured and exactly one selected object passes
 * ChecksContextForProjectExistence. The two upload items appear only when that object is itself of
 * the configured project type. Toolbar clicks go through OnMenuItemClick, which matches the item
 * name and builds a service from the injected SDK services, the selected object and a model.
 * Structure upload and mass upload then run in a non-modal progress window, and any other name
 * opens the filter window. The constructor initializes ModuleConfChecker, which both Build methods
 * read.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Menu;
using Ascon.Pilot.SDK.Toolbar;
using Valvofen.Client.Base;
using Valvofen.Client.Base.Extensions;
using Valvofen.Client.Base.Loaders;
using Valvofen.Client.Base.ModuleConf;
using Valvofen.Client.Base.Utils;
using Valvofen.Client.Base.Views;
using Valvofen.Client.MassUploadDownloadDocuments.Models;
using Valvofen.Client.MassUploadDownloadDocuments.Services;
using Valvofen.Client.MassUploadDownloadDocuments.ViewModels;
using Valvofen.Client.MassUploadDownloadDocuments.Views;
using IDataObject = Ascon.Pilot.SDK.IDataObject;
using LicenseChecker = Valvofen.Client.Base.LicenseChecker;

namespace Valvofen.Client.MassUploadDownloadDocuments
{
    [Export(typeof(IToolbar<ObjectsViewContext>))]
    [Export(typeof(IMenu<ObjectsViewContext>))]
    public class Main : IToolbar<ObjectsViewContext>, IMenu<ObjectsViewContext>
    {
        /// <summary>
        /// Item names identify each command. Both Build methods register them and OnMenuItemClick
        /// compares the clicked name against them, so a changed value must stay identical in all
        /// three places.
        /// </summary>
        private const string
            MENU_ITEM_UPLOAD_STRUCTURE_AND_DOCUMENTS = "valvofen_uploadStructureAndDocuments";

        private const string
            MENU_ITEM_MASS_DOCUMENT_UPLOAD = "valvofen_massDocumentUpload";

        private const string
            MENU_ITEM_MASS_DOCUMENT_DOWNLOAD = "valvofen_massDocumentDownload";

        /// <summary>
        /// Injected SDK services kept only so they can be handed to the services and windows
        /// created on each click.
        /// </summary>
        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _objectModifier;
        private readonly ISearchService _searchService;
        private readonly IPilotDialogService _pilotDialogService;
        private readonly ITransitionManager _transitionManager;
        private readonly IAttributeFormatParser _attributeFormatParser;
        /// <summary>
        /// Both Build methods check this first, and add nothing until IsLicenseCaptured is true.
        /// </summary>
        private readonly LicenseChecker _licenseChecker;
        private readonly IPilotStorageCommandController _pilotStorageCommandController;

        /// <summary>
        /// One instance is created per Main and shared by every FilterWindow opened from it.
        /// </summary>
        private readonly FilterService _filterService;

        [ImportingConstructor]
        public Main(
            IObjectsRepository repository,
            IObjectModifier modifier,
            IFileProvider fileProvider,
            ISearchService searchService,
            IPilotDialogService pilotDialogService,
            ITransitionManager transitionManager,
            IAttributeFormatParser attributeFormatParser,
            IPilotStorageCommandController pilotStorageCommandController,
            ILicenseManager licenseManager,
            IEventAggregator eventAggregator,
            IPersonalSettings personalSettings)
        {
            _repository = repository;
            _objectModifier = modifier;
            _searchService = searchService;
            _pilotDialogService = pilotDialogService;
            _transitionManager = transitionManager;
            _attributeFormatParser = attributeFormatParser;
            _pilotStorageCommandController = pilotStorageCommandController;

            _licenseChecker = new LicenseChecker(licenseManager, eventAggregator);
            _filterService = new FilterService(_pilotDialogService, _repository, _objectModifier, fileProvider);

            // Must run before either Build method, because they and
            // ChecksContextForProjectExistence read ModuleConfChecker.Conf for the project and
            // document type names.
            ModuleConfChecker.Init(personalSettings);
        }

        public void Build(IToolbarBuilder builder, ObjectsViewContext context)
        {
            if (!_licenseChecker.IsLicenseCaptured)
            {
                return;
            }

            var selectedObjects = context.SelectedObjects.ToList();
            var selectedObject = selectedObjects.FirstOrDefault();

            // Build is synchronous, so the async check is started with Task.Run and the UI thread
            // blocks on Result. Because Task.Run starts the check outside the UI synchronization
            // context, its awaits resume on pool threads rather than on the blocked UI thread.
            if (selectedObjects.Count != 1 ||
                !Task.Run(() => ChecksContextForProjectExistence(selectedObject)).Result)
            {
                return;
            }

            builder.AddSeparatorIfNot();

            // The upload items need the selection to be a project itself. An object that only
            // passed the check by lying in a project gets the download item alone.
            if (ModuleConfChecker.Conf.ProjectTypeName.Equals(selectedObject?.Type.Name))
            {
                builder.AddButtonItem(MENU_ITEM_UPLOAD_STRUCTURE_AND_DOCUMENTS)
                       .WithHeader(Properties.Resources.ToolbarItem_UploadStructureAndDocuments)
                       .WithIcon(Properties.Resources.Icon_UploadStructureAndDocuments);

                builder.AddButtonItem(MENU_ITEM_MASS_DOCUMENT_UPLOAD)
                       .WithHeader(Properties.Resources.ToolbarItem_MassDocumentUpload)
                       .WithIcon(Properties.Resources.Icon_MassDocumentUpload);
            }

            builder.AddButtonItem(MENU_ITEM_MASS_DOCUMENT_DOWNLOAD)
                   .WithHeader(Properties.Resources.ToolbarItem_MassDocumentDownload)
                   .WithIcon(Properties.Resources.Icon_MassDocumentDownload);
        }

        /// <summary>
        /// Same visibility rules as the toolbar Build, applied to menu items. Any change to the
        /// conditions has to be made in both methods.
        /// </summary>
        public void Build(IMenuBuilder builder, ObjectsViewContext context)
        {
            if (!_licenseChecker.IsLicenseCaptured)
            {
                return;
            }

            var selectedObjects = context.SelectedObjects.ToList();
            var selectedObject = selectedObjects.FirstOrDefault();

            if (selectedObjects.Count != 1 ||
                !Task.Run(() => ChecksContextForProjectExistence(selectedObject)).Result)
            {
                return;
            }

            builder.AddSeparatorIfNot();

            if (ModuleConfChecker.Conf.ProjectTypeName.Equals(selectedObject?.Type.Name))
            {
                builder.AddItem(MENU_ITEM_UPLOAD_STRUCTURE_AND_DOCUMENTS)
                       .WithHeader(Properties.Resources.ToolbarItem_UploadStructureAndDocuments)
                       .WithIcon(Properties.Resources.Icon_UploadStructureAndDocuments);

                builder.AddItem(MENU_ITEM_MASS_DOCUMENT_UPLOAD)
                       .WithHeader(Properties.Resources.ToolbarItem_MassDocumentUpload)
                       .WithIcon(Properties.Resources.Icon_MassDocumentUpload);
            }

            builder.AddItem(MENU_ITEM_MASS_DOCUMENT_DOWNLOAD)
                   .WithHeader(Properties.Resources.ToolbarItem_MassDocumentDownload)
                   .WithIcon(Properties.Resources.Icon_MassDocumentDownload);
        }

        public void OnToolbarItemClick(string name, ObjectsViewContext context)
        {
            // Toolbar buttons use the same names as the menu items, so one dispatch serves both.
            OnMenuItemClick(name, context);
        }

        public void OnMenuItemClick(string name, ObjectsViewContext context)
        {
            var selectedObject = context.SelectedObjects.FirstOrDefault();

            if (selectedObject == null)
            {
                return;
            }

            if (MENU_ITEM_UPLOAD_STRUCTURE_AND_DOCUMENTS.Equals(name))
            {
                // The dialog offers only Excel file filters. Cancelling returns before any service
                // is created, and only the chosen FileName is passed on in the model.
                using (var openFileDialog = new OpenFileDialog { Filter = Util.GetExcelFilters(), DefaultExt = Base.Properties.Resources.File_Excel_DefaultExt })
                {
                    if (openFileDialog.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }

                    var service = new UploadStructureAndDocumentsService(_repository,
                                                                          _objectModifier,
                                                                          _searchService,
                                                                          _transitionManager,
                                                                          _attributeFormatParser,
                                                                          selectedObject,
                                                                          new MassDocumentUploadModel { FilePath = openFileDialog.FileName });

                    var viewModel = new UploadStructureAndDocumentsViewModel(service, _pilotDialogService);
                    var window = new OperationProgressWindow(viewModel);
                    // Show is non-modal, so this method returns while the operation runs. The
                    // using block disposes only the dialog, not the progress window.
                    window.Show();
                }
            }

            else if (MENU_ITEM_MASS_DOCUMENT_UPLOAD.Equals(name))
            {
                var massDocumentUploadWindow = new MassDocumentUploadWindow();
                massDocumentUploadWindow.ShowDialog();

                // The flag is false when the window was closed without the execute command, for
                // example with the close button. In that case nothing is uploaded.
                if (!massDocumentUploadWindow.ViewModel.IsClickOnExecutionCommand)
                {
                    return;
                }

                var service = new MassDocumentUploadService(_repository,
                                                            _objectModifier,
                                                            _searchService,
                                                            _transitionManager,
                                                            _attributeFormatParser,
                                                            _pilotStorageCommandController,
                                                            _pilotDialogService,
                                                            selectedObject,
                                                            massDocumentUploadWindow.ViewModel.Model);

                var viewModel = new MassDocumentUploadProgressViewModel(service, _pilotDialogService);
                var window = new OperationProgressWindow(viewModel);
                window.Show();
                // Publishing starts only after the progress window closes, whether the run
                // finished or the user closed it. The call's result is not awaited here.
                window.Closed += (sender, args) => { service.PublishFilesAsync(); };
            }

            else
            {
                // Any name other than the two upload items, the download item included, opens the
                // modal filter window for the selected object.
                var filterWindow = new FilterWindow(_filterService, selectedObject);
                filterWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Decides whether the selection is a project or lies in one. An object of the project type
        /// returns true at once. The workflow-triggers folder type, a type with no child types and
        /// the document type return false without loading anything. Otherwise the objects from
        /// selectedObject.Context() of the project or triggers-folder type are loaded. The result
        /// is true only if at least one was found and all are projects. Example: loading one
        /// project and one triggers folder gives false, and loading one project gives true.
        /// </summary>
        private async Task<bool> ChecksContextForProjectExistence(IDataObject selectedObject)
        {
            var contextType = selectedObject.Type.Name;
            var projectType = ModuleConfChecker.Conf.ProjectTypeName;
            var documentType = ModuleConfChecker.Conf.DocumentTypeName;

            if (projectType.Equals(contextType))
            {
                return true;
            }

            if ("valvofen_workflow_triggers_folder".Equals(contextType) || selectedObject.Type.Children.Count == 0 || documentType.Equals(contextType))
            {
                return false;
            }

            var loader = new DataObjectLoader(_repository);
            var dataObjects = await loader.Load(selectedObject.Context(), e => projectType.Equals(e.Type.Name) || "valvofen_workflow_triggers_folder".Equals(e.Type.Name));

            return dataObjects.Count > 0 && dataObjects.All(e => projectType.Equals(e.Type.Name));
        }
    }
}
