/*
 * Adds CRS commands to the Pilot objects view, both as toolbar buttons and as context-menu items.
 * The two Build methods offer items only when the license is captured and exactly one object is
 * selected. A document of the configured type gets the export-comments-to-PDF item, but only if
 * its source file is a PDF. A CRS document gets the generate and update items. Clicks from both
 * places go to OnMenuItemClick, which builds the matching service and progress view model and
 * shows them in a non-modal progress window.
 */
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Menu;
using Ascon.Pilot.SDK.Toolbar;
using Valvofen.Client.Base;
using Valvofen.Client.Base.Extensions;
using Valvofen.Client.Base.Loaders;
using Valvofen.Client.Base.ModuleConf;
using Valvofen.Client.Base.ViewModels;
using Valvofen.Client.Base.Views;
using Valvofen.Client.CRS.Properties;
using Valvofen.Client.CRS.Services;
using Valvofen.Client.CRS.ViewModels;
using Valvofen.Client.CRS.Views;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

namespace Valvofen.Client.CRS
{
    /// <summary>
    /// Exported under both contracts so the host uses this class for the toolbar and for the
    /// context menu.
    /// </summary>
    [Export(typeof(IToolbar<ObjectsViewContext>))]
    [Export(typeof(IMenu<ObjectsViewContext>))]
    public class Main : IToolbar<ObjectsViewContext>, IMenu<ObjectsViewContext>
    {
        /// <summary>
        /// Item names link the built items to the cases in OnMenuItemClick, and the same strings
        /// serve both the toolbar and the menu.
        /// </summary>
        private const string MENU_ITEM_EXPORT_COMMENTS_TO_PDF = "valvofen_exportCommentsToPDF";
        private const string MENU_ITEM_GENERATE_CRS = "valvofen_generateCRS";
        private const string MENU_ITEM_UPDATE_COMMENTS = "valvofen_updateComments";
        /// <summary>
        /// Compared with the selected object's type name to recognise a CRS document.
        /// </summary>
        private const string DOCUMENT_CRS_TYPE_NAME = "valvofen_document_crs";
        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly IFileProvider _fileProvider;
        private readonly ISearchService _search;
        private readonly IPilotDialogService _pilotDialogService;
        private readonly IAttributeFormatParser _attributeFormatParser;
        private readonly ITransitionManager _transitionManager;
        private readonly LicenseChecker _licenseChecker;

        [ImportingConstructor]
        public Main(
            IObjectsRepository repository,
            IObjectModifier modifier,
            IFileProvider fileProvider,
            ISearchService searchService,
            IPilotDialogService pilotDialogService,
            IAttributeFormatParser attributeFormatParser,
            ITransitionManager transitionManager,
            ILicenseManager licenseManager,
            IEventAggregator eventAggregator,
            IPersonalSettings personalSettings)
        {
            _repository = repository;
            _modifier = modifier;
            _fileProvider = fileProvider;
            _search = searchService;
            _pilotDialogService = pilotDialogService;
            _attributeFormatParser = attributeFormatParser;
            _transitionManager = transitionManager;
            // Build reads IsLicenseCaptured from this checker before adding any item.
            _licenseChecker = new LicenseChecker(licenseManager, eventAggregator);
            // Must run before any Build call, because both Build methods read
            // ModuleConfChecker.Conf.DocumentTypeName.
            ModuleConfChecker.Init(personalSettings);
        }

        public void Build(IToolbarBuilder builder, ObjectsViewContext context)
        {
            if (!_licenseChecker.IsLicenseCaptured) return;
            var selectedObjects = context.SelectedObjects.ToList();
            var selectedObject = selectedObjects.FirstOrDefault();
            // FirstOrDefault returns null on an empty selection, and the count check drops
            // multi-selections, so items appear only for exactly one object.
            if (selectedObject == null || selectedObjects.Count != 1) return;
            // The configured type is tested first, so if it equals the CRS type name, only the
            // export item is offered.
            if (ModuleConfChecker.Conf.DocumentTypeName.Equals(selectedObject.Type.Name))
            {
                // Runs the async PDF check on the thread pool and blocks on its result, so Build
                // returns only after the source document has been loaded. A non-PDF source adds
                // nothing.
                if (!Task.Run(() => CheckThatSourceFileIsPDF(selectedObject)).Result) return;
                builder.AddSeparatorIfNot();
                builder.AddButtonItem(MENU_ITEM_EXPORT_COMMENTS_TO_PDF)
                    .WithHeader(Resources.ToolbarItem_ExportCommentsToPDF)
                    .WithIcon(Resources.Icon_ExportCommentsToPDF);
            }
            else if (DOCUMENT_CRS_TYPE_NAME.Equals(selectedObject.Type.Name))
            {
                builder.AddSeparatorIfNot();
                builder.AddButtonItem(MENU_ITEM_GENERATE_CRS)
                    .WithHeader(Resources.ToolbarItem_GenerateCRS)
                    .WithIcon(Resources.Icon_File_Earmark_Arrow_Down);
                builder.AddButtonItem(MENU_ITEM_UPDATE_COMMENTS)
                    .WithHeader(Resources.ToolbarItem_UpdateComments)
                    .WithIcon(Resources.Icon_File_Earmark_Arrow_Up);
            }
        }

        /// <summary>
        /// Same rules as the toolbar Build, but adds menu items instead of buttons.
        /// </summary>
        public void Build(IMenuBuilder builder, ObjectsViewContext context)
        {
            if (!_licenseChecker.IsLicenseCaptured) return;
            var selectedObjects = context.SelectedObjects.ToList();
            var selectedObject = selectedObjects.FirstOrDefault();
            if (selectedObject == null || selectedObjects.Count != 1) return;
            if (ModuleConfChecker.Conf.DocumentTypeName.Equals(selectedObject.Type.Name))
            {
                if (!Task.Run(() => CheckThatSourceFileIsPDF(selectedObject)).Result) return;
                builder.AddSeparatorIfNot();
                builder.AddItem(MENU_ITEM_EXPORT_COMMENTS_TO_PDF)
                    .WithHeader(Resources.ToolbarItem_ExportCommentsToPDF)
                    .WithIcon(Resources.Icon_ExportCommentsToPDF);
            }
            else if (DOCUMENT_CRS_TYPE_NAME.Equals(selectedObject.Type.Name))
            {
                builder.AddSeparatorIfNot();
                builder.AddItem(MENU_ITEM_GENERATE_CRS)
                    .WithHeader(Resources.ToolbarItem_GenerateCRS)
                    .WithIcon(Resources.Icon_File_Earmark_Arrow_Down);
                builder.AddItem(MENU_ITEM_UPDATE_COMMENTS)
                    .WithHeader(Resources.ToolbarItem_UpdateComments)
                    .WithIcon(Resources.Icon_File_Earmark_Arrow_Up);
            }
        }

        public void OnToolbarItemClick(string name, ObjectsViewContext context)
        {
            // Toolbar clicks share the menu handler, since both use the same item names.
            OnMenuItemClick(name, context);
        }

        public void OnMenuItemClick(string name, ObjectsViewContext context)
        {
            // Only the first selected object is used, and the single-selection rule is left to
            // Build.
            var selectedObject = context.SelectedObjects?.FirstOrDefault();
            if (selectedObject == null) return;
            OperationProgressViewModel vm = null;
            switch (name)
            {
                case MENU_ITEM_EXPORT_COMMENTS_TO_PDF:
                {
                    var service = new ExportCommentsToPDFService(_repository, _modifier, _fileProvider, selectedObject);
                    vm = new ExportCommentsToPDFViewModel(service, _pilotDialogService);
                    break;
                }
                case MENU_ITEM_GENERATE_CRS:
                {
                    var generateCRSSettingsWindow = new GenerateCRSWindow(_repository, _attributeFormatParser);
                    generateCRSSettingsWindow.ShowDialog();
                    // IsContinue stays false when the dialog is closed without running its
                    // command, so vm stays null and nothing is shown.
                    if (!generateCRSSettingsWindow.ViewModel.IsContinue) break;
                    // Passes the dialog's whole state collection, and each state carries its own
                    // IsChecked flag.
                    var service = new GenerateCRSService(_repository, _modifier, _search, _fileProvider, selectedObject, generateCRSSettingsWindow.ViewModel.States);
                    vm = new GenerateCRSProgressViewModel(service, _pilotDialogService);
                    break;
                }
                // Handles the update-comments item and any other name.
                default:
                {
                    var service = new UpdateCommentsService(_repository, _modifier, _search, _fileProvider, _attributeFormatParser, _transitionManager, selectedObject);
                    vm = new UpdateCommentsViewModel(service, _pilotDialogService);
                    break;
                }
            }
            // vm is null only when the CRS dialog was cancelled.
            if (vm == null) return;
            var view = new OperationProgressWindow(vm);
            // Show is non-modal, so the progress window runs alongside the main window.
            view.Show();
        }

        /// <summary>
        /// Collects the target ids of SourceFiles relations and loads them through
        /// DataObjectLoader, using one predicate that accepts Loaded and another that accepts
        /// Loaded or NonExistent. It then takes the first object and its first file. For example,
        /// "Plan.PDF" gives true because the case is ignored, while no source relation or no file
        /// gives false.
        /// </summary>
        private async Task<bool> CheckThatSourceFileIsPDF(IDataObject selectedObject)
        {
            /* Check that source file is PDF */
            var sourceDocumentIds = selectedObject.Relations.Where(rw => rw.Type == ObjectRelationType.SourceFiles).Select(rs => rs.TargetId);
            var sourceDocument = (await new DataObjectLoader(_repository).Load(sourceDocumentIds, d => d.State == DataState.Loaded, d => d.State == DataState.Loaded || d.State == DataState.NonExistent)).FirstOrDefault();
            var sourceFile = sourceDocument?.Files.FirstOrDefault();
            return sourceFile != null && sourceFile.Name.EndsWith(".pdf", System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
