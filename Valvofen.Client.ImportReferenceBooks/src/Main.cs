/*
 * Adds import and export commands to the Pilot object-view context menu for a single selected
 * reference-books object, and on click gathers the user's input and starts the matching operation
 * in a progress window. Build shows the items only while a license is captured and exactly one
 * object of the reference-books type is selected. OnMenuItemClick either collects import settings
 * from a modal dialog or asks for a target Excel file. It then builds the service from the
 * selected object and these inputs, wraps it in a progress view model and opens a non-modal
 * OperationProgressWindow.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Menu;
using Microsoft.Win32;
using Valvofen.Client.Base;
using Valvofen.Client.Base.Constants;
using Valvofen.Client.Base.Extensions;
using Valvofen.Client.Base.ModuleConf;
using Valvofen.Client.Base.Utils;
using Valvofen.Client.Base.ViewModels;
using Valvofen.Client.Base.Views;
using Valvofen.Client.ImportReferenceBooks.Properties;
using Valvofen.Client.ImportReferenceBooks.Services;
using Valvofen.Client.ImportReferenceBooks.ViewModels;
using Valvofen.Client.ImportReferenceBooks.Views;

namespace Valvofen.Client.ImportReferenceBooks
{
    /// <summary>
    /// The MEF export lets the Pilot client discover this class as a context-menu extension and
    /// create it through the importing constructor.
    /// </summary>
    [Export(typeof(IMenu<ObjectsViewContext>))]
    public class Main : IMenu<ObjectsViewContext>
    {
        /// <summary>
        /// These names are the keys that Build registers and OnMenuItemClick switches on, so both
        /// places must use the same constants.
        /// </summary>
        private const string MENU_ITEM_IMPORT_REFERENCE_BOOKS = "valvofen_importReferenceBooks";
        private const string MENU_ITEM_EXPORT_REFERENCE_BOOKS = "valvofen_exportReferenceBooks";

        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly ISearchService _searchService;
        private readonly IPilotDialogService _pilotDialogService;
        private readonly IAttributeFormatParser _attributeFormatParser;
        private readonly ITransitionManager _transitionManager;
        private readonly LicenseChecker _licenseChecker;

        [ImportingConstructor]
        public Main(
            IObjectsRepository repository,
            IObjectModifier modifier,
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
            _searchService = searchService;
            _pilotDialogService = pilotDialogService;
            _attributeFormatParser = attributeFormatParser;
            _transitionManager = transitionManager;
            // The checker is created once here and queried on every menu build; while no license
            // is captured, no items are added.
            _licenseChecker = new LicenseChecker(licenseManager, eventAggregator);

            ModuleConfChecker.Init(personalSettings);
        }

        public void Build(IMenuBuilder builder, ObjectsViewContext context)
        {
            if (!_licenseChecker.IsLicenseCaptured)
                return;

            var selectedObjects = context.SelectedObjects.ToList();
            var selectedObject = selectedObjects.FirstOrDefault();
            // If several objects, no object, or an object of another type is selected, the menu is
            // left untouched.
            if (selectedObject == null || selectedObjects.Count != 1 ||
                !TypeNames.REFERENCE_BOOKS.Equals(selectedObject.Type.Name))
                return;

            builder.AddSeparatorIfNot();
            builder.AddItem(MENU_ITEM_IMPORT_REFERENCE_BOOKS)
                .WithHeader(Resources.MenuItem_ImportReferenceBooks)
                .WithIcon(Resources.Icon_ImportReferenceBook);
            builder.AddItem(MENU_ITEM_EXPORT_REFERENCE_BOOKS)
                .WithHeader(Resources.MenuItem_ExportReferenceBooks)
                .WithIcon(Resources.Icon_ExportReferenceBook);
        }

        public void OnMenuItemClick(string name, ObjectsViewContext context)
        {
            // Only the first selected object is used; the type and count checks from Build are not
            // repeated here.
            var selectedObject = context.SelectedObjects.FirstOrDefault();
            if (selectedObject == null)
                return;

            OperationProgressViewModel viewModel;
            switch (name)
            {
                case MENU_ITEM_IMPORT_REFERENCE_BOOKS:
                    var importWindow = new ImportReferenceBooksWindow(_repository, selectedObject);
                    importWindow.ShowDialog();
                    // If the dialog is closed without passing its OK validation, IsContinue stays
                    // false and no operation is started.
                    if (!importWindow.IsContinue)
                        return;

                    var model = importWindow.Model;
                    viewModel = new ImportReferenceBooksProgressViewModel(
                        new ImportReferenceBooksService(_repository, _modifier, _searchService, _attributeFormatParser,
                            _transitionManager, selectedObject, model.SelectedType, model.FilePath,
                            model.SelectedWorksheet, model.RowNumberWithMacros), _pilotDialogService);
                    break;

                case MENU_ITEM_EXPORT_REFERENCE_BOOKS:
                    var saveFileDialog = new SaveFileDialog
                    {
                        Filter = Util.GetExcelFilters(),
                        DefaultExt = Base.Properties.Resources.File_Excel_DefaultExt
                    };
                    // ShowDialog returns a nullable bool; both null and false mean the user
                    // cancelled, so nothing is exported.
                    if (saveFileDialog.ShowDialog() != true)
                        return;

                    viewModel = new ExportReferenceBooksProgressViewModel(
                        new ExportReferenceBooksService(_repository, selectedObject, saveFileDialog.FileName),
                        _pilotDialogService);
                    break;

                default:
                    // Any other item name returns before a progress window is created, because
                    // viewModel stays unassigned.
                    return;
            }

            var operationProgressWindow = new OperationProgressWindow(viewModel);
            // Show is non-modal, so this handler returns while the operation keeps running in the
            // progress window.
            operationProgressWindow.Show();
        }
    }
}
