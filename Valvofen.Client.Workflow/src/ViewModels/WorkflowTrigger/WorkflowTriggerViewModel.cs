/*
 * Window-level trigger view model that adds a title taken from the model, a Create or Save button
 * caption chosen by mode, and the command that saves and then closes the view. The close action is
 * supplied after construction through SetViewCloseAction.
 */
using System;
using Ascon.Pilot.SDK;
using Valvofen.Client.Workflow.Enums;
using Valvofen.Client.Workflow.Properties;
using Valvofen.Client.Workflow.Services;
using Prism.Commands;

namespace Valvofen.Client.Workflow.ViewModels.WorkflowTrigger
{
    public class WorkflowTriggerViewModel : WorkflowTriggerControlViewModel
    {
        private Action _viewCloseAction;
        public string WindowTitle => Model.WindowTitle;

        public string ApplyButtonContent => ShowMode == WorkflowTriggerShowModes.Create
            ? Resources.Button_Create
            : Resources.Button_Save;

        public WorkflowTriggerViewModel(
            WorkflowTriggerService service,
            WorkflowTriggerShowModes showMode,
            IDataObject selectedObject) : base(service, showMode, selectedObject)
        {
            // The view closes only when SaveChanges reports success; the command is enabled while
            // the model's FieldValidation passes.
            CreateOrUpdateCommand = new DelegateCommand(async () =>
                {
                    var result = await Model.SaveChanges();
                    if (result)
                        _viewCloseAction?.Invoke();
                },
                () => Model.FieldValidation());
        }

        /// <summary>
        /// If this is never called, a successful save leaves the view open.
        /// </summary>
        public void SetViewCloseAction(Action viewCloseAction)
        {
            _viewCloseAction = viewCloseAction;
        }
    }
}
