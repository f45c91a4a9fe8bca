/*
 * Adds workflow commands to the Pilot object-view toolbar and context menu, and routes clicks from
 * both to one handler. Both Build methods offer the same items for a single selected object. A
 * workflow-triggers folder gets the distribution matrix and trigger creation, a trigger gets
 * editing, and any other object gets its related workflows. Clicks open the matrix or the related
 * workflows as tabs, or a modal trigger settings window in Create or Edit mode. A single
 * DistributionMatrixService, built in the constructor, is passed to every page and window opened
 * from here.
 */
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Menu;
using Ascon.Pilot.SDK.Toolbar;
using Valvofen.Client.Base;
using Valvofen.Client.Base.Constants;
using Valvofen.Client.Base.Extensions;
using Valvofen.Client.Base.ModuleConf;
using Valvofen.Client.Workflow.Enums;
using Valvofen.Client.Workflow.Properties;
using Valvofen.Client.Workflow.Services;
using Valvofen.Client.Workflow.ViewModels.WorkflowTrigger;
using Valvofen.Client.Workflow.Views;
using System.ComponentModel.Composition;
using System.Linq;

namespace Valvofen.Client.Workflow
{
    /// <summary>
    /// Exported under both the toolbar and the menu contracts so the client can discover the class
    /// for each of them.
    /// </summary>
    [Export(typeof(IToolbar<ObjectsViewContext>))]
    [Export(typeof(IMenu<ObjectsViewContext>))]
    public class Main : IToolbar<ObjectsViewContext>, IMenu<ObjectsViewContext>
    {
        /// <summary>
        /// The same names serve as toolbar button and menu item names, which is what lets
        /// OnToolbarItemClick forward straight to OnMenuItemClick.
        /// </summary>
        private const string MENU_ITEM_DISTRIBUTION_MATRIX = "valvofen_distributionMatrix";
        private const string MENU_ITEM_CREATE_WORKFLOW_TRIGGER = "valvofen_createWorkflowTrigger";
        private const string MENU_ITEM_EDIT_WORKFLOW_TRIGGER = "valvofen_editWorkflowTrigger";
        private const string MENU_ITEM_RELATED_WORKFLOWS = "valvofen_relatedWorkflows";
        private readonly ITabServiceProvider _tabServiceProvider;
        private readonly DistributionMatrixService _distributionMatrixService;
        private readonly LicenseChecker _licenseChecker;

        [ImportingConstructor]
        public Main(
            IObjectsRepository repository,
            IObjectModifier modifier,
            ISearchService searchService,
            IPilotDialogService pilotDialogService,
            ITabServiceProvider tabServiceProvider,
            ILicenseManager licenseManager,
            IEventAggregator eventAggregator,
            IPersonalSettings personalSettings)
        {
            _tabServiceProvider = tabServiceProvider;
            // This service also creates the WorkflowTriggerService that the trigger windows use,
            // so the tabs and dialogs share the same repository, modifier, dialog and search
            // dependencies.
            _distributionMatrixService = new DistributionMatrixService(repository, modifier, pilotDialogService, searchService, tabServiceProvider);
            _licenseChecker = new LicenseChecker(licenseManager, eventAggregator);
            ModuleConfChecker.Init(personalSettings);
        }

        public void Build(IToolbarBuilder builder, ObjectsViewContext context)
        {
            if (!_licenseChecker.IsLicenseCaptured) return;
            var selectedObjects = context.SelectedObjects.ToList();
            var selectedObject = selectedObjects.FirstOrDefault();
            if (selectedObject == null || selectedObjects.Count != 1) return;
            // The separator is added before the type checks, and every single-object selection
            // then gets at least one button after it.
            builder.AddSeparatorIfNot();
            // The folder and trigger types are tested first; every other type, including unrelated
            // ones, falls through to the related-workflows button.
            if (TypeNames.VALVOFEN_WORKFLOW_TRIGGERS_FOLDER.Equals(selectedObject.Type.Name))
            {
                builder.AddButtonItem(MENU_ITEM_DISTRIBUTION_MATRIX)
                    .WithHeader(Resources.ToolbarItem_DistributionMatrix)
                    .WithIcon(Resources.Icon_Table);
                builder.AddButtonItem(MENU_ITEM_CREATE_WORKFLOW_TRIGGER)
                    .WithHeader(Resources.WorkflowSettingsWindow_Create);
            }
            else if (TypeNames.VALVOFEN_WORKFLOW_TRIGGER.Equals(selectedObject.Type.Name))
            {
                builder.AddButtonItem(MENU_ITEM_EDIT_WORKFLOW_TRIGGER)
                    .WithHeader(Resources.WorkflowSettingsWindow_Edit);
            }
            else
            {
                builder.AddButtonItem(MENU_ITEM_RELATED_WORKFLOWS)
                    .WithHeader(Resources.ToolbarItem_RelatedWorkflows);
            }
        }

        /// <summary>
        /// This mirrors the toolbar Build with menu items; keep the two lists in step, since clicks
        /// from both are handled by OnMenuItemClick.
        /// </summary>
        public void Build(IMenuBuilder builder, ObjectsViewContext context)
        {
            if (!_licenseChecker.IsLicenseCaptured) return;
            var selectedObjects = context.SelectedObjects.ToList();
            var selectedObject = selectedObjects.FirstOrDefault();
            if (selectedObject == null || selectedObjects.Count != 1) return;
            builder.AddSeparatorIfNot();
            if (TypeNames.VALVOFEN_WORKFLOW_TRIGGERS_FOLDER.Equals(selectedObject.Type.Name))
            {
                builder.AddItem(MENU_ITEM_DISTRIBUTION_MATRIX)
                    .WithHeader(Resources.ToolbarItem_DistributionMatrix)
                    .WithIcon(Resources.Icon_Table);
                builder.AddItem(MENU_ITEM_CREATE_WORKFLOW_TRIGGER)
                    .WithHeader(Resources.WorkflowSettingsWindow_Create);
            }
            else if (TypeNames.VALVOFEN_WORKFLOW_TRIGGER.Equals(selectedObject.Type.Name))
            {
                builder.AddItem(MENU_ITEM_EDIT_WORKFLOW_TRIGGER)
                    .WithHeader(Resources.WorkflowSettingsWindow_Edit);
            }
            else
            {
                builder.AddItem(MENU_ITEM_RELATED_WORKFLOWS)
                    .WithHeader(Resources.ToolbarItem_RelatedWorkflows);
            }
        }

        public void OnToolbarItemClick(string name, ObjectsViewContext context)
        {
            OnMenuItemClick(name, context);
        }

        public void OnMenuItemClick(string name, ObjectsViewContext context)
        {
            // Unlike Build, this reads only the first selection and does not recheck its type, so
            // it relies on the item having been offered for a matching object.
            var selectedObject = context.SelectedObjects?.FirstOrDefault();
            if (selectedObject == null) return;
            switch (name)
            {
                case MENU_ITEM_DISTRIBUTION_MATRIX:
                    // The matrix tab receives the selected folder, whose children become the
                    // trigger rows.
                    _tabServiceProvider.OpenTabPage(Resources.Tab_DistributionMatrix, new DistributionMatrixPage(_distributionMatrixService, selectedObject));
                    break;
                case MENU_ITEM_CREATE_WORKFLOW_TRIGGER:
                    // Create and Edit use the same window and view model class and differ only in
                    // show mode; Create receives the folder and Edit receives the trigger.
                    new WorkflowSettingsWindow(new WorkflowTriggerViewModel(_distributionMatrixService.WorkflowTriggerService, WorkflowTriggerShowModes.Create, selectedObject)).ShowDialog();
                    break;
                case MENU_ITEM_EDIT_WORKFLOW_TRIGGER:
                    new WorkflowSettingsWindow(new WorkflowTriggerViewModel(_distributionMatrixService.WorkflowTriggerService, WorkflowTriggerShowModes.Edit, selectedObject)).ShowDialog();
                    break;
                case MENU_ITEM_RELATED_WORKFLOWS:
                    // The related-workflows tab receives whatever object was selected, which
                    // becomes the source of its task rows.
                    _tabServiceProvider.OpenTabPage(Resources.ToolbarItem_RelatedWorkflows, new InitiatedWorkflowsPage(_distributionMatrixService, selectedObject));
                    break;
            }
        }
    }
}
