/*
 * Exact-match filter for a decimal attribute. A null Value turns the filter off. A stored value
 * matches only when it is boxed as a decimal and equal to Value. The text form comes from ToString
 * and is read back with decimal.TryParse. Both use the current culture, and text that fails to
 * parse clears the filter.
 */
using System;
using Ascon.Pilot.SDK;
using Prism.Mvvm;

namespace Valvofen.Client.MassUploadDownloadDocuments.Models.Attributes
{
    public class AttributeDecimalModel : BindableBase, IAttributeModel
    {
        public TypeInfo TypeInfo { get; }
        public IAttribute Attribute { get; }

        private decimal? _value;

        public decimal? Value
        {
            get => _value;
            set
            {
                _value = value;
                RaisePropertyChanged(nameof(Value));
            }
        }

        public AttributeDecimalModel(TypeInfo typeInfo, IAttribute attribute)
        {
            TypeInfo = typeInfo;
            Attribute = attribute;
        }

        public bool BeFiltered(IDataObject dataObject)
        {
            if (_value == null)
                return true;

            if (!dataObject.Attributes.TryGetValue(Attribute.Name, out var value))
                return false;

            // A stored value of any other numeric type fails the type test and never matches.
            if (value is decimal dValue)
                return _value.Equals(dValue);
            
            return false;
        }
        public bool GetJsonValue(out string value)
        {
            value = Value?.ToString();
            return _value != null;
        }
        public void SetJsonValue(string value)
        {
            // Text that cannot be parsed, including null, sets Value to null rather than throwing.
            if (decimal.TryParse(value, out var newValue))
                Value = newValue;
            else
                Value = null;
        }
    }
}
