/*
 * Binding surface of a choice-list attribute row: the choices, the current text and the editable
 * flag from the configuration.
 */
using System.Collections.ObjectModel;

namespace Valvofen.Client.Workflow.Models.WorkflowTrigger.AttributeRow
{
    public interface IAttributeComboBoxRowModel
    {
        bool IsEditable { get; }
        ObservableCollection<string> Values { get; }
        string Value { get; set; }
    }
}
