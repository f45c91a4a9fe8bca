/*
 * Exact-match filter for an integer attribute, held as a long. A null Value turns the filter off.
 * A stored value matches only when it is boxed as a long and equal to Value. The text form comes
 * from ToString and is read back with long.TryParse, and text that fails to parse clears the
 * filter.
 */
using Ascon.Pilot.SDK;
using Prism.Mvvm;

namespace Valvofen.Client.MassUploadDownloadDocuments.Models.Attributes
{
    public class AttributeIntegerModel : BindableBase, IAttributeModel
    {
        public TypeInfo TypeInfo { get; }
        public IAttribute Attribute { get; }

        private long? _value;

        public long? Value
        {
            get => _value;
            set
            {
                _value = value;
                RaisePropertyChanged(nameof(Value));
            }
        }

        public AttributeIntegerModel(TypeInfo typeInfo, IAttribute attribute)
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
            
            // A boxed int would fail this type test, so only values stored as long can match.
            if (value is long iValue)
                return _value.Equals(iValue);
            
            return false;
        }
        public bool GetJsonValue(out string value)
        {
            value = _value?.ToString();
            return _value != null;
        }
        public void SetJsonValue(string value)
        {
            if (long.TryParse(value, out var newValue))
                Value = newValue;
            else
                Value = null;
        }
    }
}
