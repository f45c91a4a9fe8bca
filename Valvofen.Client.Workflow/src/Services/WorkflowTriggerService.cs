/*
 * Creates, updates and checks for duplicate workflow trigger objects, and builds a workflow from a
 * task template. Trigger edits go through the shared ObjectModifier and are committed by Apply. A
 * workflow is built as a tree: CreateWorkflowFromTemplate creates the root, one stage per template
 * child, and tasks under each stage. Attachment and relation links are queued on the same
 * modifier, so the whole tree is committed by a single Apply, or discarded by Clear if any step
 * throws. GetWorkflowTemplates supplies the templates that can be chosen, and
 * ShowReferenceBookDialog lets the user pick objects from the configured reference book.
 */
using Ascon.Pilot.SDK;
using Valvofen.Client.Base;
using Valvofen.Client.Base.Loaders;
using Valvofen.Client.Base.Models.Xml;
using Valvofen.Client.Base.Utils;
using Valvofen.Client.Workflow.Models.WorkflowTrigger;
using Valvofen.Client.Workflow.Models.WorkflowTrigger.AttributeRow;
using Valvofen.Client.Workflow.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using static Ascon.Pilot.SDK.ObjectFields;
using IDataObject = Ascon.Pilot.SDK.IDataObject;
using ObjectState = Ascon.Pilot.SDK.ObjectState;

namespace Valvofen.Client.Workflow.Services
{
    public class WorkflowTriggerService
    {
        public IObjectsRepository ObjectsRepository { get; }
        public IObjectModifier ObjectModifier { get; }
        public IPilotDialogService PilotDialogService { get; }
        public ISearchService SearchService { get; }

        /// <summary>
        /// Relation name used on both sides of the link between a template and each workflow
        /// created from it.
        /// </summary>
        public const string LINK_TEMPLATE_WORKFLOW_TO_WORKFLOW = "TemplateWorkflow_Workflow";

        public WorkflowTriggerService(IObjectsRepository objectsRepository, IObjectModifier objectModifier, IPilotDialogService pilotDialogService, ISearchService searchService)
        {
            ObjectsRepository = objectsRepository;
            ObjectModifier = objectModifier;
            PilotDialogService = pilotDialogService;
            SearchService = searchService;
        }

        public bool ShowReferenceBookDialog(ConfigurationXml conf, out IReadOnlyList<IDataObject> selectedObjects)
        {
            // Inserts the attribute two characters before the end of the configured XML, which
            // puts it inside a closing "/>" of a self-closing element. An XML string shorter than
            // two characters makes Insert throw.
            var xml = conf.ElementBook.OriginalXml.Insert(conf.ElementBook.OriginalXml.Length - 2, " Kind=\"Object\"");
            var options = PilotDialogService.NewOptions()
                .WithAllowMultiSelect(conf.ElementBook.AllowMultiSelect)
                .WithAllowChecking(true);
            selectedObjects = PilotDialogService.ShowReferenceBookDialog(xml, null, options).ToList();
            // The out list is always a materialised list, so callers can use Count; true means at
            // least one object was chosen.
            return selectedObjects.Count > 0;
        }

        /// <summary>
        /// Looks for a child of model.Parent whose "name" attribute equals model.Name. As a side
        /// effect, it warns the user when such a child is found.
        /// </summary>
        public async Task<bool> CheckWorkflowTriggerExists(CreateWorkflowTriggerModel model)
        {
            var builder = SearchService.GetObjectQueryBuilder()
                .Must(ParentId.Be(model.Parent.Id))
                .Must(AttributeFields.String("name").Be(model.Name));

            var loader = new SearchResultLoader(SearchService);
            var ids = await loader.Search(builder);

            if (ids.Count > 0)
            {
                // The localised message has a {0} placeholder that receives the clashing name.
                MessageBox.Show(string.Format(Resources.WorkflowSettingsWindow_Create_Exists, model.Name), Resources.WorkflowSettingsWindow_Create, MessageBoxButton.OK, MessageBoxImage.Warning);
                return true;
            }
            return false;
        }

        public void CreateWorkflowTrigger(CreateWorkflowTriggerModel model)
        {
            var type = ObjectsRepository.GetType("valvofen_workflow_trigger");
            SetWorkflowTriggerAttributeValues(ObjectModifier.Create(model.Parent, type), model);
            // Create only queues the new object; nothing is stored until Apply.
            ObjectModifier.Apply();
        }

        public void UpdateWorkflowTrigger(EditWorkflowTriggerModel model)
        {
            // Edits the existing settings object in place, writing the same attribute set as
            // creation.
            SetWorkflowTriggerAttributeValues(ObjectModifier.Edit(model.WorkflowSettings), model);
            ObjectModifier.Apply();
        }

        /// <summary>
        /// Shared by create and edit, so both paths store identical attributes: events as a long,
        /// the template by its Id, and the type by its Name rather than its id.
        /// </summary>
        private static void SetWorkflowTriggerAttributeValues(IObjectBuilder objectBuilder, IWorkflowTriggerModel model)
        {
            objectBuilder
                .SetAttribute("name", model.Name)
                .SetAttribute("events", (long)model.Events)
                .SetAttribute("template", model.SelectedTemplate.Value.Id)
                .SetAttribute("type", model.SelectedType.Name)
                .SetAttribute("configuration", CreateConfiguration(model.Attributes));
        }

        /// <summary>
        /// Serialises the attribute rows into a flat JSON object of name to value, for example
        /// {"a":"1","b":"x"}. Rows whose value is null or empty are left out, so no rows gives
        /// "{}". Two rows with the same attribute name make Dictionary.Add throw.
        /// </summary>
        private static string CreateConfiguration(IEnumerable<IAttributeRowModel> attributes)
        {
            var dictionary = new Dictionary<string, string>();
            foreach (var attribute in attributes)
            {
                var value = attribute.GetValueToSaveInJson();
                if (!string.IsNullOrEmpty(value))
                {
                    dictionary.Add(attribute.Attribute.Name, value);
                }
            }
            var options = new JsonSerializerOptions() { IgnoreNullValues = true, WriteIndented = false };
            return JsonSerializer.Serialize(dictionary, options);
        }

        /// <summary>
        /// Returns every task template found by type, keeping only those whose state is Alive or
        /// Frozen.
        /// </summary>
        public async Task<IReadOnlyList<IDataObject>> GetWorkflowTemplates()
        {
            var type = ObjectsRepository.GetType("Task_template_05339782-CCBA-4786-80C3-0F6C7E0EF3C5");
            var builder = SearchService.GetEmptyQueryBuilder()
                .Must(TypeId.Be(type.Id));

            var loader = new SearchResultLoader(SearchService);
            var ids = await loader.Search(builder);

            var dataObjectLoader = new DataObjectLoader(ObjectsRepository);
            return await dataObjectLoader.Load(ids, f => f.ObjectStateInfo.State == ObjectState.Alive || f.ObjectStateInfo.State == ObjectState.Frozen);
        }

        /// <summary>
        /// Builds the workflow root with Guid.Empty as its parent, copies the template's non-null
        /// attributes, then creates the stages and attachment links and links the template to the
        /// workflow. Apply runs only after everything is queued. On any exception, Clear drops the
        /// partly built tree and the error is logged instead of thrown.
        /// </summary>
        public void CreateWorkflowFromTemplate(IDataObject eventObject, Guid templateId, ITaskTemplateItem template)
        {
            try
            {
                var type = ObjectsRepository.GetType(template.TypeId);
                // The current person's main position is stored as "initiator" on the root, on each
                // stage and on each task.
                var currentPersonPosition = ObjectsRepository.GetCurrentPerson().MainPosition.Position;
                var builder = ObjectModifier.Create(Guid.Empty, type)
                    .SetAttribute("initiator", new[] { currentPersonPosition });
                foreach (var pair in template.Attributes)
                {
                    if (pair.Value != null)
                    {
                        builder.SetAttributeAsObject(pair.Key, pair.Value);
                    }
                }

                // Stages are numbered from 1 in the order of template.Children; for example, three
                // children get orders 1, 2 and 3.
                var order = 1;
                foreach (var child in template.Children)
                {
                    CreateWorkflowFromTemplateStage(eventObject, builder.DataObject.Id, child, order, currentPersonPosition);
                    order++;
                }

                CreateWorkflowFromTemplateAttachmentsConnect(builder.DataObject.Id, template.Attachments);

                var linkId = Guid.NewGuid();
                // Both ends of the relation share one link Id and one name. One end targets the
                // template and the other targets the new workflow.
                ObjectModifier.CreateLink(new Relation
                {
                    Id = linkId,
                    Name = LINK_TEMPLATE_WORKFLOW_TO_WORKFLOW,
                    TargetId = templateId,
                    Type = ObjectRelationType.Assignment
                }, new Relation
                {
                    Id = linkId,
                    Name = LINK_TEMPLATE_WORKFLOW_TO_WORKFLOW,
                    TargetId = builder.DataObject.Id,
                    Type = ObjectRelationType.Assignment
                });

                ObjectModifier.Apply();
            }
            catch (System.Exception e)
            {
                ObjectModifier.Clear();
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Creates one stage under the workflow. It sets order, the initial "none" state and
        /// autoCompleteParent = 1 before the template attributes are copied, then creates the
        /// stage's tasks and attachment links.
        /// </summary>
        private void CreateWorkflowFromTemplateStage(IDataObject eventObject, Guid workflowGuid, ITaskTemplateItem template, int order, int currentPersonPosition)
        {
            var type = ObjectsRepository.GetType(template.TypeId);
            var builder = ObjectModifier.Create(workflowGuid, type)
                .SetAttribute("order", order)
                .SetAttribute("state", SystemStates.TASK_NONE_STATE_ID)
                .SetAttribute("autoCompleteParent", 1)
                .SetAttribute("initiator", new[] { currentPersonPosition });
            foreach (var pair in template.Attributes)
            {
                if (pair.Value != null)
                {
                    builder.SetAttributeAsObject(pair.Key, pair.Value);
                }
            }

            foreach (var child in template.Children)
            {
                CreateWorkflowFromTemplateTask(eventObject, builder.DataObject.Id, child, currentPersonPosition);
            }

            CreateWorkflowFromTemplateAttachmentsConnect(builder.DataObject.Id, template.Attachments);
        }

        /// <summary>
        /// Creates one task under a stage. The template's stored absolute "deadlineDate" is never
        /// copied. Instead, "deadlineDateRelativeForTemplate" is parsed and turned into a
        /// "deadlineDate" counted from the current UTC time.
        /// </summary>
        private void CreateWorkflowFromTemplateTask(IDataObject eventObject, Guid stageId, ITaskTemplateItem template, int currentPersonPosition)
        {
            var type = ObjectsRepository.GetType(template.TypeId);
            var builder = ObjectModifier.Create(stageId, type)
                .SetAttribute("initiator", new[] { currentPersonPosition });
            foreach (var pair in template.Attributes)
            {
                var value = pair.Value;
                var key = pair.Key;

                if (value != null && !"deadlineDate".Equals(key))
                {
                    if ("deadlineDateRelativeForTemplate".Equals(key))
                    {
                        key = "deadlineDate";
                        value = DeadlineSplit.Parse(value as string).GetNewDeadlineFrom(DateTime.UtcNow);
                    }
                    builder.SetAttributeAsObject(key, value);
                }
            }

            var linkId = Guid.NewGuid();
            // Links the event object and the new task as a Child relation pair sharing one link
            // Id.
            ObjectModifier.CreateLink(new Relation
            {
                Id = linkId,
                TargetId = eventObject.Id,
                Type = ObjectRelationType.Child
            }, new Relation
            {
                Id = linkId,
                TargetId = builder.DataObject.Id,
                Type = ObjectRelationType.Child
            });

            // The event object is already linked to the task by the relation above, so it is
            // filtered out of the attachments to avoid linking it a second time.
            CreateWorkflowFromTemplateAttachmentsConnect(builder.DataObject.Id, template.Attachments.Where(wg => !wg.Equals(eventObject.Id)));
        }

        /// <summary>
        /// Queues one Child relation pair per attachment, each pair with its own new link Id shared
        /// by both ends. An empty sequence adds nothing.
        /// </summary>
        private void CreateWorkflowFromTemplateAttachmentsConnect(Guid target, IEnumerable<Guid> attachments)
        {
            foreach (var attachmentId in attachments)
            {
                var link = Guid.NewGuid();
                ObjectModifier.CreateLink(new Relation
                {
                    Id = link,
                    TargetId = target,
                    Type = ObjectRelationType.Child
                }, new Relation
                {
                    Id = link,
                    TargetId = attachmentId,
                    Type = ObjectRelationType.Child
                });
            }
        }
    }
}
