/*
 * Filter model for a string attribute that treats Value as a glob pattern. For example, "*.pdf"
 * matches "plan.pdf". A blank pattern turns the filter off. The text form is the pattern itself.
 */
using Ascon.Pilot.SDK;
using DotNet.Globbing;
using Prism.Mvvm;

namespace Valvofen.Client.MassUploadDownloadDocuments.Models.Attributes
{
    public class AttributeStringModel : BindableBase, IAttributeModel
    {
        public TypeInfo TypeInfo { get; }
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

        public AttributeStringModel(TypeInfo typeInfo, IAttribute attribute)
        {
            TypeInfo = typeInfo;
            Attribute = attribute;
        }

        public bool BeFiltered(IDataObject dataObject)
        {
            if (string.IsNullOrWhiteSpace(_value))
                return true;

            // An object without this attribute is excluded.
            if (!dataObject.Attributes.TryGetValue(Attribute.Name, out var value))
                return false;

            // The pattern is parsed again on every call, and it is matched against the stored
            // value's ToString text.
            return Glob.Parse(_value).IsMatch(value.ToString());
        }
        public bool GetJsonValue(out string value)
        {
            value = _value;
            return !string.IsNullOrWhiteSpace(_value);
        }
        public void SetJsonValue(string value) => Value = value;
    }
}
