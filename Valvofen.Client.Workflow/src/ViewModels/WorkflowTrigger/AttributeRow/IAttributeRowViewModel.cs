/*
 * View-side contract for an attribute row: its header text and the show mode.
 */
using Valvofen.Client.Workflow.Enums;

namespace Valvofen.Client.Workflow.ViewModels.WorkflowTrigger.AttributeRow
{
    public interface IAttributeRowViewModel
    {
        string Header { get; }
        WorkflowTriggerShowModes ShowMode { get; }
    }
}
