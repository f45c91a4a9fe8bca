using Ascon.Pilot.SDK;

namespace Valvofen.Client.Workflow.Models.InitiatedWorkflow
{
    /// <summary>
    /// Выбранные фильтры обзорных листов
    /// </summary>
    public class IwSelectedFiltersCache : System.ICloneable
    {
        /// <summary>
        /// Выбранное состояние обзорного листа
        /// </summary>
        public IUserState SelectedWorkflowState { get; set; }

        /// <summary>
        /// Выбранное состояние задачи
        /// </summary>
        public IUserState SelectedTaskState { get; set; }

        /// <summary>
        /// Выбранный исполнитель
        /// </summary>
        public Person SelectedTaskExecutor { get; set; }

        #region ICloneable

        /// <inheritdoc />
        public object Clone()
        {
            // Shallow copy: the clone has its own property slots, so reassigning a filter on it
            // leaves the original untouched, but the state and Person objects are shared.
            return new IwSelectedFiltersCache
            {
                SelectedWorkflowState = SelectedWorkflowState,
                SelectedTaskState = SelectedTaskState,
                SelectedTaskExecutor = SelectedTaskExecutor
            };
        }

        #endregion
    }
}
