/*
 * Binding surface for an attribute row that holds one typed Value.
 */
namespace Valvofen.Client.Workflow.Models.WorkflowTrigger.AttributeRow
{
    public interface IAttributeGenericRowModel<TValueType>
    {
	    TValueType Value { get; set; }
    }
}
