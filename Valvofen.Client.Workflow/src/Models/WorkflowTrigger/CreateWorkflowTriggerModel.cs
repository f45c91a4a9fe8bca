/*
 * Sets up a workflow trigger model for a new settings object in a given folder. After the
 * templates load, the first one is selected by default. Saving first asks the service whether a
 * matching trigger exists; it reports false and creates nothing if so, and otherwise creates the
 * trigger and reports true.
 */
using Valvofen.Client.Workflow.Properties;
using Valvofen.Client.Workflow.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;

namespace Valvofen.Client.Workflow.Models.WorkflowTrigger
{
    public class CreateWorkflowTriggerModel : WorkflowTriggerModel
    {
        public override string WindowTitle => Resources.WorkflowSettingsWindow_Create;
        
        /// <summary>
        /// Папка для хранения данных
        /// </summary>
        public IDataObject Parent { get; }
        
        /// <inheritdoc />
        public override Guid? Id { get; }
        
        /// <summary>
        /// Конструктор класса <see cref="CreateWorkflowTriggerModel"/>
        /// </summary>
        /// <param name="service"><see cref="WorkflowTriggerService"/></param>
        /// <param name="templateFolder">Папка для хранения данных</param>
        public CreateWorkflowTriggerModel(
            WorkflowTriggerService service, 
            IDataObject templateFolder) : base(service)
        {
            Parent = templateFolder;
        }

        /// <inheritdoc />
        protected override void OnLoadedTemplateValues()
        {
            // Example: with templates T1 and T2 loaded, T1 is preselected; with none, the
            // selection is null.
            SelectedTemplate = Templates.FirstOrDefault();
        }

        public override async Task<bool> SaveChanges()
        {
            // A false result tells the caller that nothing was created because a matching trigger
            // already exists.
            if (await Service.CheckWorkflowTriggerExists(this))
                return false;

            Service.CreateWorkflowTrigger(this);
            return true;
        }
    }
}
