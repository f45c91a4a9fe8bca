/*
 * Adds TRM-document commands to the Pilot object view toolbar and context menu and runs the one
 * clicked. Both Build methods add items only when a license is captured and exactly one object of
 * type valvofen_document_trm is selected. That object's "type" attribute decides between the
 * upload item and the generate and send pair. Clicks from either surface go through
 * OnMenuItemClick. It builds the matching service around the selected object and the injected
 * Pilot services, wraps it in a progress view model and opens it in a non-modal
 * OperationProgressWindow.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Menu;
using Ascon.Pilot.SDK.Toolbar;
using Valvofen.Client.Base;
using Valvofen.Client.Base.Extensions;
using Valvofen.Client.Base.ModuleConf;
using Valvofen.Client.Base.ViewModels;
using Valvofen.Client.Base.Views;
using Valvofen.Client.TRM.Properties;
using Valvofen.Client.TRM.Services;
using Valvofen.Client.TRM.ViewModels;
using Valvofen.Client.TRM.Views;

namespace Valvofen.Client.TRM
{
    /// <summary>
    /// Exported through MEF under both extension interfaces, so the host picks up this class for
    /// the toolbar and the context menu alike.
    /// </summary>
    [Export(typeof(IToolbar<ObjectsViewContext>))]
    [Export(typeof(IMenu<ObjectsViewContext>))]
    public class Main : IToolbar<ObjectsViewContext>,
        IMenu<ObjectsViewContext>
    {
        /// <summary>
        /// These host services are kept only to be handed to the TRM services built on each click.
        /// </summary>
        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly IFileProvider _fileProvider;
        private readonly ISearchService _searchService;
        private readonly IPilotDialogService _pilotDialogService;
        private readonly IAttributeFormatParser _attributeFormatParser;
        private readonly ITransitionManager _transitionManager;
        /// <summary>
        /// Built from the license manager and event aggregator; its IsLicenseCaptured flag gates
        /// both Build methods.
        /// </summary>
        private readonly LicenseChecker _licenseChecker;

        [ImportingConstructor]
        public Main(IObjectsRepository repository, IFileProvider fileProvider, IObjectModifier modifier,
            ISearchService searchService, IPilotDialogService pilotDialogService,
            IPersonalSettings personalSettings, IAttributeFormatParser attributeFormatParser,
            ITransitionManager transitionManager, ILicenseManager licenseManager,
            IEventAggregator eventAggregator)
        {
            _repository = repository;
            _fileProvider = fileProvider;
            _modifier = modifier;
            _searchService = searchService;
            _pilotDialogService = pilotDialogService;
            _attributeFormatParser = attributeFormatParser;
            _transitionManager = transitionManager;
            _licenseChecker = new LicenseChecker(licenseManager, eventAggregator);

            // Runs once, when the host constructs this class, with the injected personal settings.
            ModuleConfChecker.Init(personalSettings);
        }

        /// <summary>
        /// Each name is used both to add an item in Build and to dispatch a click in
        /// OnMenuItemClick, so the two must stay identical.
        /// </summary>
        private const string MENU_ITEM_GENERATE_TRM = "valvofen_generateTRM";
        private const string MENU_ITEM_SEND_TRM = "valvofen_sendTRM";
        private const string MENU_ITEM_UPLOAD_TRM = "valvofen_uploadTRM";

        public void Build(IToolbarBuilder builder, ObjectsViewContext context)
        {
            // Without a captured license nothing is added, so none of the commands is reachable.
            if (!_licenseChecker.IsLicenseCaptured)
                return;

            // ToList lets the count and the first element be read from one enumeration of the
            // selection.
            var selectedDataObjects = context.SelectedObjects.ToList();
            var firstSelectedDataObject = selectedDataObjects.FirstOrDefault();
            // Items appear only for a single selection whose type name is exactly
            // valvofen_document_trm; two such documents, or one of another type, add nothing.
            if (firstSelectedDataObject != null && selectedDataObjects.Count == 1 &&
                "valvofen_document_trm".Equals(firstSelectedDataObject.Type.Name))
            {
                builder.AddSeparatorIfNot();

                // string.Equals(object) returns false for a null or non-string attribute value, so
                // such documents fall to the else branch and get generate and send.
                if ("Входящий".Equals(firstSelectedDataObject.Attributes["type"]))
                {
                    _ = builder.AddButtonItem(MENU_ITEM_UPLOAD_TRM)
                        .WithHeader(Resources.ToolbarItem_UploadTRM)
                        .WithIcon(Resources.Icon_UploadTRM);
                }
                else
                {
                    _ = builder.AddButtonItem(MENU_ITEM_GENERATE_TRM)
                        .WithHeader(Resources.ToolbarItem_GenerateTRM)
                        .WithIcon(Resources.Icon_GenerateTRM);
                    _ = builder.AddButtonItem(MENU_ITEM_SEND_TRM)
                        .WithHeader(Resources.ToolbarItem_SendTRM)
                        .WithIcon(Resources.Icon_SendTRM);
                }
            }
        }

        /// <summary>
        /// Same license, selection and type checks as the toolbar Build, but adds context menu
        /// items instead of buttons.
        /// </summary>
        public void Build(IMenuBuilder builder, ObjectsViewContext context)
        {
            if (!_licenseChecker.IsLicenseCaptured)
                return;

            var selectedDataObjects = context.SelectedObjects.ToList();
            var firstSelectedDataObject = selectedDataObjects.FirstOrDefault();
            if (firstSelectedDataObject != null && selectedDataObjects.Count == 1 &&
                "valvofen_document_trm".Equals(firstSelectedDataObject.Type.Name))
            {
                builder.AddSeparatorIfNot();

                if ("Входящий".Equals(firstSelectedDataObject.Attributes["type"]))
                {
                    _ = builder.AddItem(MENU_ITEM_UPLOAD_TRM)
                        .WithHeader(Resources.ToolbarItem_UploadTRM)
                        .WithIcon(Resources.Icon_UploadTRM);
                }
                else
                {
                    _ = builder.AddItem(MENU_ITEM_GENERATE_TRM)
                        .WithHeader(Resources.ToolbarItem_GenerateTRM)
                        .WithIcon(Resources.Icon_GenerateTRM);
                    _ = builder.AddItem(MENU_ITEM_SEND_TRM)
                        .WithHeader(Resources.ToolbarItem_SendTRM)
                        .WithIcon(Resources.Icon_SendTRM);
                }
            }
        }

        /// <summary>
        /// Toolbar clicks share the menu handler, since both surfaces use the same item names.
        /// </summary>
        public void OnToolbarItemClick(string name, ObjectsViewContext context)
        {
            OnMenuItemClick(name, context);
        }

        /// <summary>
        /// Acts on the first selected object only; it does not re-check the license, the selection
        /// count or the type that Build checked.
        /// </summary>
        public void OnMenuItemClick(string name, ObjectsViewContext context)
        {
            var firstSelectedDataObject = context.SelectedObjects.FirstOrDefault();
            if (firstSelectedDataObject == null)
                return;

            OperationProgressViewModel operationProgressViewModel;
            switch (name)
            {
                case MENU_ITEM_GENERATE_TRM:

                    // The options dialog is modal; if it is closed without running its execute
                    // command, IsContinue stays false and generation is skipped.
                    var generateTRMWindow = new GenerateTRMWindow();
                    _ = generateTRMWindow.ShowDialog();
                    if (!generateTRMWindow.ViewModel.IsContinue)
                        return;

                    operationProgressViewModel = new GenerateTRMProgressViewModel(
                        new GenerateTRMService(_repository, _fileProvider, _modifier, _searchService,
                            firstSelectedDataObject, generateTRMWindow.ViewModel.Model), _pilotDialogService);

                    break;

                case MENU_ITEM_SEND_TRM:

                    operationProgressViewModel = new SendTRMViewModel(
                        new SendTRMService(_repository, _fileProvider, _searchService, firstSelectedDataObject),
                        _pilotDialogService);

                    break;

                // Catches the upload item and any other name, so an unrecognized item name would
                // start an upload.
                default:

                    operationProgressViewModel = new UploadTRMViewModel(
                        new UploadTRMService(_repository, _fileProvider, _modifier, _searchService,
                            _attributeFormatParser, _transitionManager, firstSelectedDataObject), _pilotDialogService);

                    break;
            }
            if (operationProgressViewModel == null)
                return;

            // Shown with Show, not ShowDialog, so this handler returns while the progress window
            // stays open.
            var operationProgressWindow = new OperationProgressWindow(operationProgressViewModel);
            operationProgressWindow.Show();
        }
    }
}
