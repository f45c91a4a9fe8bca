/*
 * Sets up a workflow trigger model that edits an existing settings object. The constructor copies
 * name, events, type and configuration from the object's attributes into the base model. After the
 * templates load, the stored template is selected by Id. Saving always sends an update through the
 * service and reports success, with no existence check as in creation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Valvofen.Client.Workflow.Properties;
using Valvofen.Client.Workflow.Services;
using Ascon.Pilot.SDK;

namespace Valvofen.Client.Workflow.Models.WorkflowTrigger
{
    public class EditWorkflowTriggerModel : WorkflowTriggerModel
    {
        public override string WindowTitle => Resources.WorkflowSettingsWindow_Edit;
        
        /// <summary>
        /// Вариант обзорного листа
        /// </summary>
        public IDataObject WorkflowSettings { get; }
        
        /// <inheritdoc />
        public override Guid? Id => WorkflowSettings.Id;
        
        /// <summary>
        /// Конструктор класса <see cref="EditWorkflowTriggerModel"/>
        /// </summary>
        /// <param name="service"><see cref="WorkflowTriggerService"/></param>
        /// <param name="workflowSettings">Вариант обзорного листа</param>
        public EditWorkflowTriggerModel(
            WorkflowTriggerService service,
            IDataObject workflowSettings) : base(service)
        {
            WorkflowSettings = workflowSettings;
            
            if (workflowSettings.Attributes.TryGetValue("name", out var value))
                Name = (string) value;
            
            // When the events attribute is missing, the Create event is the default.
            Events = Enums.WorkflowTriggerEvents.Create;
            if (workflowSettings.Attributes.TryGetValue("events", out value))
                Events = (Enums.WorkflowTriggerEvents) (long) value;

            if (workflowSettings.Attributes.TryGetValue("type", out value))
            {
                var stringValue = (string) value;
                // The stored type name is matched against the available types; no match leaves
                // SelectedType null.
                SelectedType = Types.FirstOrDefault(f => f.Name.Equals(stringValue));
            }
            
            if (workflowSettings.Attributes.TryGetValue("configuration", out value))
            {
                // The configuration maps attribute names to string values, as in the distribution
                // matrix rows.
                var confAttributes = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>((string) value,
                    new System.Text.Json.JsonSerializerOptions {IgnoreNullValues = true});
                
                foreach (var attribute in Attributes)
                {
                    // Only attributes of the model that have a key in the configuration get a
                    // value; extra keys are ignored.
                    if (confAttributes.TryGetValue(attribute.Attribute.Name, out var val))
                        attribute.SetValue(val);
                }
            }
        }

        /// <inheritdoc />
        protected override void OnLoadedTemplateValues()
        {
            // Without a stored template the selection is left unchanged.
            if (!WorkflowSettings.Attributes.TryGetValue("template", out var value))
                return;
            
            var templateId = (Guid) value;
            // Matches by the Id of each entry's Value; an unknown Id leaves the selection null.
            SelectedTemplate = Templates.FirstOrDefault(f => f.Value.Id.Equals(templateId));
        }
        
        public override Task<bool> SaveChanges()
        {
            Service.UpdateWorkflowTrigger(this);
            // Always reports success; the update is not checked here.
            return Task.FromResult(true);
        }
    }
}
