/*
 * Row model for a date-time attribute. In JSON the value is stored as its tick count, or as null
 * when nothing is chosen.
 */
using System;
using Ascon.Pilot.SDK;
using Prism.Mvvm;

namespace Valvofen.Client.Workflow.Models.WorkflowTrigger.AttributeRow
{
    public class AttributeDateTimeRowModel : BindableBase, IAttributeGenericRowModel<DateTime?>, IAttributeRowModel
    {
        public IAttribute Attribute { get; }

        private DateTime? _value;
        public DateTime? Value
        {
            get => _value;
            set
            {
                _value = value;
                RaisePropertyChanged(nameof(Value));
            }
        }

        public AttributeDateTimeRowModel(IAttribute attribute)
        {
            Attribute = attribute;
        }

        public string GetValueToSaveInJson()
        {
            return _value?.Ticks.ToString();
        }

        public void SetValue(string value)
        {
            // Rebuilds the value from the saved tick string. The result has Kind Unspecified, and
            // a null string converts to zero ticks, which is the minimum date.
            Value = new DateTime(Convert.ToInt64(value));
        }
    }
}
