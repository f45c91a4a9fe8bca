/*
 * Row model for a free-text string attribute that has no configured choices. The text is saved to
 * JSON and restored unchanged, and it is null until something is entered.
 */
using Ascon.Pilot.SDK;
using Prism.Mvvm;

namespace Valvofen.Client.Workflow.Models.WorkflowTrigger.AttributeRow
{
	public class AttributeStringRowModel : BindableBase, IAttributeGenericRowModel<string>, IAttributeRowModel
    {
        public IAttribute Attribute { get; }

        private string _value;

        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                RaisePropertyChanged(nameof(Value));
            }
        }

        public AttributeStringRowModel(IAttribute attribute)
        {
            Attribute = attribute;
        }

        public string GetValueToSaveInJson()
        {
            // An empty string is saved as it is. Only the combo-box row maps its placeholder to
            // null.
            return _value;
        }

        public void SetValue(string value)
        {
            Value = value;
        }
    }
}
