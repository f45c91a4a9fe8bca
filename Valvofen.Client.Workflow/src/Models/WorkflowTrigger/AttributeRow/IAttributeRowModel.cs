/*
 * Common contract for a row: its attribute, plus conversion of its value to and from a JSON
 * string.
 */
using Ascon.Pilot.SDK;

namespace Valvofen.Client.Workflow.Models.WorkflowTrigger.AttributeRow
{
    public interface IAttributeRowModel
    {
        IAttribute Attribute { get; }

        string GetValueToSaveInJson();

        void SetValue(string value);
    }
}
