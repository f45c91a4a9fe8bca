/*
 * Base view model for creating or editing a workflow trigger: the constructor reads field titles
 * from the trigger type's attributes, picks a create or edit model by show mode, and the other
 * properties pass through to that model. Setters of fields the command may depend on re-evaluate
 * CreateOrUpdateCommand, which derived classes assign. Model notifications are forwarded by name,
 * and an Attributes notification drops the cached attribute collection so the next read rebuilds
 * it.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Ascon.Pilot.SDK;
using Valvofen.Client.Workflow.Enums;
using Valvofen.Client.Workflow.Models.WorkflowTrigger;
using Valvofen.Client.Workflow.Services;
using Prism.Commands;
using Prism.Mvvm;

namespace Valvofen.Client.Workflow.ViewModels.WorkflowTrigger
{
    public class WorkflowTriggerControlViewModel : BindableBase
    {
        protected readonly IWorkflowTriggerModel Model;
        protected readonly WorkflowTriggerService Service;

        public WorkflowTriggerShowModes ShowMode { get; }

        public string NameTitle { get; }

        public string Name
        {
            get => Model.Name;
            set
            {
                Model.Name = value;
                CreateOrUpdateCommand?.RaiseCanExecuteChanged();
            }
        }

        public string EventsTitle { get; }

        /// <summary>
        /// Mirrors the Create flag of the model's Events value; the setter adds or removes only
        /// that flag.
        /// </summary>
        public bool IsCreateEvent
        {
            get => Model.Events.HasFlag(WorkflowTriggerEvents.Create);
            set
            {
                SetWorkflowTriggerEvents(WorkflowTriggerEvents.Create, value);
                CreateOrUpdateCommand?.RaiseCanExecuteChanged();
            }
        }

        public bool IsChangeEvent
        {
            get => Model.Events.HasFlag(WorkflowTriggerEvents.Change);
            set
            {
                SetWorkflowTriggerEvents(WorkflowTriggerEvents.Change, value);
                CreateOrUpdateCommand?.RaiseCanExecuteChanged();
            }
        }

        public string TemplateTitle { get; }

        public ObservableCollection<WorkflowTemplate> Templates => Model.Templates;

        public WorkflowTemplate SelectedTemplate
        {
            get => Model.SelectedTemplate;
            set
            {
                Model.SelectedTemplate = value;
                CreateOrUpdateCommand?.RaiseCanExecuteChanged();
            }
        }

        public string TypeTitle { get; }

        public ObservableCollection<IType> Types => Model.Types;

        public IType SelectedType
        {
            get => Model.SelectedType;
            set
            {
                Model.SelectedType = value;
                CreateOrUpdateCommand?.RaiseCanExecuteChanged();
            }
        }

        private ObservableAttributeCollection _attributes;
        /// <summary>
        /// Built lazily and cached until the model raises a change for Attributes.
        /// </summary>
        public ObservableAttributeCollection Attributes => _attributes ??= new ObservableAttributeCollection(Model.Attributes, ShowMode);

        /// <summary>
        /// This class never assigns it, so it stays null and the ?. calls do nothing unless a
        /// subclass sets it.
        /// </summary>
        public DelegateCommand CreateOrUpdateCommand { get; protected set; }

        public WorkflowTriggerControlViewModel(WorkflowTriggerService service, WorkflowTriggerShowModes showMode, IDataObject selectedObject)
        {
            Service = service;
            ShowMode = showMode;
            // The trigger type's attributes must include name, events, type and template; a
            // missing key throws KeyNotFoundException, and duplicate attribute names make
            // ToDictionary throw.
            var attributeByName = service.ObjectsRepository.GetType("valvofen_workflow_trigger").Attributes
                .ToDictionary(ks => ks.Name);

            NameTitle = attributeByName["name"].Title;
            EventsTitle = attributeByName["events"].Title;
            TypeTitle = attributeByName["type"].Title;
            TemplateTitle = attributeByName["template"].Title;

            // Only Create mode gets a creation model; Edit, Show and any other mode get an edit
            // model for selectedObject.
            Model = showMode switch
            {
                WorkflowTriggerShowModes.Create => new CreateWorkflowTriggerModel(service, selectedObject),
                _ => new EditWorkflowTriggerModel(service, selectedObject)
            };
            Model.PropertyChanged += (sender, args) =>
            {
                // Cleared before re-raising so bindings that re-read Attributes get a collection
                // wrapping the new models.
                if (nameof(Attributes).Equals(args.PropertyName))
                    _attributes = null;
                RaisePropertyChanged(args.PropertyName);
                // Template changes coming from the model itself also re-check the command.
                if (nameof(SelectedTemplate).Equals(args.PropertyName))
                    CreateOrUpdateCommand?.RaiseCanExecuteChanged();
            };
        }

        /// <summary>
        /// Subtraction clears a flag correctly only because HasFlag confirmed it is set; with
        /// Create and Change both set, clearing Change leaves only Create.
        /// </summary>
        private void SetWorkflowTriggerEvents(WorkflowTriggerEvents triggerEvent, bool isEnabled)
        {
            if (isEnabled)
            {
                if (!Model.Events.HasFlag(triggerEvent))
                    Model.Events |= triggerEvent;
            }
            else
            {
                if (Model.Events.HasFlag(triggerEvent))
                    Model.Events -= triggerEvent;
            }
        }
    }
}
