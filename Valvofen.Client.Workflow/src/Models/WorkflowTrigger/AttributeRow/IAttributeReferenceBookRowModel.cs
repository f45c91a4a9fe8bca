/*
 * Binding surface of a reference-book row: the chosen object and the command that chooses it.
 */
using Ascon.Pilot.SDK;
using Prism.Commands;

namespace Valvofen.Client.Workflow.Models.WorkflowTrigger.AttributeRow
{
    public interface IAttributeReferenceBookRowModel
    {
	    IDataObject Value { get; set; }
	    DelegateCommand Select { get; }
    }
}
