/*
 * Contract for feeding a filters cache with workflow states, task states and task executors, one
 * item for each call.
 */
using Ascon.Pilot.SDK;

namespace Valvofen.Client.Workflow.Models.InitiatedWorkflow
{
    public interface IIwFiltersCacheActions
    {
        void AddWorkflowState(IUserState workflowState);

        void AddTaskState(IUserState taskState);

        void AddTaskExecutor(Person taskExecutor);
    }
}
