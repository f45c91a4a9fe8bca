/*
 * Shared base for the workflow trigger form model. On construction it walks the child types of the
 * configured project type, depth first and without repeats, to fill the type list. It then starts
 * an unawaited load of workflow templates; once they are sorted by title, they are handed to the
 * subclass through OnLoadedTemplateValues. Choosing a type rebuilds the attribute rows, with one
 * row model for each non-service attribute, picked by attribute type. Subclasses supply the Id,
 * the window title, the follow-up after templates load, and saving.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using Valvofen.Client.Workflow.Enums;
using Valvofen.Client.Workflow.Models.WorkflowTrigger.AttributeRow;
using Valvofen.Client.Workflow.Services;
using Prism.Mvvm;

namespace Valvofen.Client.Workflow.Models.WorkflowTrigger
{
    public abstract class WorkflowTriggerModel : BindableBase, IWorkflowTriggerModel
    {
        protected readonly WorkflowTriggerService Service;
        public abstract Guid? Id { get; }
        public abstract string WindowTitle { get; }

        private string _name;
        public string Name { get => _name; set { _name = value; RaisePropertyChanged(nameof(Name)); } }

        private WorkflowTriggerEvents _events;

        public WorkflowTriggerEvents Events
        {
            get => _events;
            set
            {
                _events = value;
                RaisePropertyChanged(nameof(Events));
            }
        }

        public ObservableCollection<IType> Types { get; } = new ObservableCollection<IType>();

        private IType _selectedType;

        public IType SelectedType
        {
            get => _selectedType;
            set
            {
                _selectedType = value;
                RaisePropertyChanged(nameof(SelectedType));
                // Rows are rebuilt on every assignment, even when the same type is set again, so
                // values entered in the old rows are lost.
                ChangeAttributes();
            }
        }

        private ObservableCollection<WorkflowTemplate> _templates;
        public ObservableCollection<WorkflowTemplate> Templates
        {
            get => _templates;
            // Only the template load assigns this. The subclass hook runs after the change
            // notification and only for a non-null list, so it sees the new list through
            // Templates.
            private set
            {
                _templates = value;
                RaisePropertyChanged(nameof(Templates));
                if (_templates != null)
                {
                    OnLoadedTemplateValues();
                }
            }
        }

        private WorkflowTemplate _selectedTemplate;

        public WorkflowTemplate SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                _selectedTemplate = value;
                RaisePropertyChanged(nameof(SelectedTemplate));
            }
        }

        /// <summary>
        /// If the template task has already completed, this can run inside the base constructor,
        /// before the subclass constructor body has run. Otherwise it runs later, on the
        /// continuation.
        /// </summary>
        protected abstract void OnLoadedTemplateValues();

        private IReadOnlyList<IAttributeRowModel> _attributes;

        public IReadOnlyList<IAttributeRowModel> Attributes
        {
            get => _attributes;
            private set
            {
                _attributes = value;
                RaisePropertyChanged(nameof(Attributes));
            }
        }

        protected WorkflowTriggerModel(WorkflowTriggerService service)
        {
            Service = service;

            // This set is shared across the recursion, so a type reachable from several parents is
            // listed and descended into only once. That also stops the walk from looping on a
            // cycle.
            ISet<int> checkDuplicates = new HashSet<int>();
            // The walk starts at the project type named in the module configuration. That type
            // itself is not added, only its descendants.
            var projectTypeName = Client.Base.ModuleConf.ModuleConfChecker.Conf.ProjectTypeName;
            IType projectType = service.ObjectsRepository.GetType(projectTypeName);
            GetTypes(checkDuplicates, projectType);

            // This call is not awaited, so the constructor returns before templates arrive, and
            // Templates stays null until then.
            InitAsync();
        }

        /// <summary>
        /// Depth-first, pre-order walk: a child is added, then its own children, before its next
        /// sibling. Example: project P with children A and B, where A has child C, gives the list
        /// A, C, B.
        /// </summary>
        private void GetTypes(ISet<int> checkDuplicates, IType type)
        {
            foreach (var childId in type.Children)
            {
                var childType = Service.ObjectsRepository.GetType(childId);

                //папку с Workflow-триггерами пропускаем
                if ("valvofen_workflow_triggers_folder".Equals(childType.Name))
                {
                    // The folder's child types are not visited from this branch either.
                    continue;
                }

                // Add returns false for a type Id already seen, so that subtree is not walked
                // again.
                if (checkDuplicates.Add(childType.Id))
                {
                    Types.Add(childType);
                    GetTypes(checkDuplicates, childType);
                }
            }
        }

        /// <summary>
        /// Because this is async void, an exception from GetWorkflowTemplates is not returned to
        /// the constructor.
        /// </summary>
        private async void InitAsync()
        {
            var templatesCollection = await Service.GetWorkflowTemplates();

            // Each data object is wrapped so the list can show its title, then sorted by title
            // with the default comparer. Templates without the name attribute sort by their Id
            // text.
            Templates = new ObservableCollection<WorkflowTemplate>(templatesCollection.Select(wt => new WorkflowTemplate(wt)).OrderBy(ob => ob.Title));
        }

        public bool FieldValidation()
        {
            // Name must contain non-whitespace text, and a type, a template and at least one event
            // flag must be chosen. Attribute rows are not checked.
            return
                !string.IsNullOrWhiteSpace(Name) &&
                _selectedType != null &&
                _selectedTemplate != null &&
                _events != WorkflowTriggerEvents.None;
        }

        private void ChangeAttributes()
        {
            // A fresh list is built and then swapped in with a single notification. When no type
            // is selected, the list is empty rather than null.
            var attributes = new ObservableCollection<IAttributeRowModel>();

            if (_selectedType != null)
            {
                // Service attributes are left out, and attribute types other than DateTime,
                // ElementBook and String get no row.
                foreach (var attribute in _selectedType.Attributes.Where(a => !a.IsService))
                {
                    switch (attribute.Type)
                    {
                        case AttributeType.DateTime:
                            {
                                attributes.Add(new AttributeDateTimeRowModel(attribute));
                                break;
                            }
                        case AttributeType.ElementBook:
                            {
                                attributes.Add(new AttributeReferenceBookRowModel(Service, attribute));
                                break;
                            }
                        case AttributeType.String:
                            {
                                // A String attribute with a configuration is treated as a choice
                                // list and deserialised into AttrXml. Without a configuration it
                                // is free text.
                                var configuration = attribute.Configuration2();
                                if (string.IsNullOrEmpty(configuration))
                                {
                                    attributes.Add(new AttributeStringRowModel(attribute));
                                }
                                else
                                {
                                    var attrXml = Client.Base.Models.Xml.AttrXml.Deserialize(configuration);
                                    attributes.Add(new AttributeComboBoxRowModel(attribute, attrXml));
                                }

                                break;
                            }
                    }
                }
            }

            Attributes = attributes;
        }

        public abstract Task<bool> SaveChanges();
    }

    /// <summary>
    /// Wrapper that gives a template data object a display title.
    /// </summary>
    public class WorkflowTemplate
    {
        public IDataObject Value { get; }
        /// <summary>
        /// Uses the template-name attribute when it is present, and the object's Id as text
        /// otherwise; a null Value gives null. The attribute value is cast to string, so a value of
        /// any other type throws InvalidCastException.
        /// </summary>
        public string Title => Value != null && Value.Attributes.TryGetValue("Task_template_name_CE25F101-E758-4A68-9F16-E73B72F39FBC", out var value) ? (string)value : Value?.Id.ToString();

        public WorkflowTemplate(IDataObject template)
        {
            this.Value = template;
        }
    }
}
