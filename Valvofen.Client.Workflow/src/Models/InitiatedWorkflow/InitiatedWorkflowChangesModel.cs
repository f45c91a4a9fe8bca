namespace Valvofen.Client.Workflow.Models.InitiatedWorkflow
{
    /// <summary>
    /// Класс данных для промежуточного сохранения изменений
    /// </summary>
    public class InitiatedWorkflowChangesModel
    {
        /// <summary>
        /// Наименование обзорного листа
        /// </summary>
        public string WorkflowTitle { get; set; }

        /// <summary>
        /// Наименование задачи
        /// </summary>
        public string TaskTitle { get; set; }

        /// <summary>
        /// Описание задачи
        /// </summary>
        public string TaskDescription { get; set; }

        /// <summary>
        /// Конструктор класса <see cref="InitiatedWorkflowChangesModel"/>
        /// </summary>
        /// <param name="workflowModel">Данные об экземпляре обзорного листа</param>
        public InitiatedWorkflowChangesModel(InitiatedWorkflowModel workflowModel)
        {
            // A copy of the values at construction. While editing, InitiatedWorkflowModel writes
            // here and compares these with its own fields on EndEdit.
            WorkflowTitle = workflowModel.WorkflowTitle;
            TaskTitle = workflowModel.TaskTitle;
            TaskDescription = workflowModel.TaskDescription;
        }
    }
}
