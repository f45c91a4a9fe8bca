/*
 * Three modes, Show, Create and Edit, that a row view model reports.
 */
namespace Valvofen.Client.Workflow.Enums
{
    public enum WorkflowTriggerShowModes
    {
        Show,
        Create,
        Edit
    }
}
