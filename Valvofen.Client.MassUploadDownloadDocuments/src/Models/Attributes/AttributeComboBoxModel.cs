/*
 * Filter model for an attribute whose choices come from an AttrXml item list, with a placeholder
 * entry put in front. While the placeholder is selected, BeFiltered accepts every object;
 * otherwise the object's attribute text must equal the selected item. GetJsonValue and
 * SetJsonValue round-trip the selection, and blank input maps back to the placeholder.
 */
using System;
using System.Collections.ObjectModel;
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.Models.Xml;
using Prism.Mvvm;

namespace Valvofen.Client.MassUploadDownloadDocuments.Models.Attributes
{
    public class AttributeComboBoxModel : BindableBase, IAttributeModel
    {
        public TypeInfo TypeInfo { get; }
        public IAttribute Attribute { get; }

        private string _value;

        /// <summary>
        /// Placeholder item at index 0; selecting it turns the filter off.
        /// </summary>
        private const string NONE = "- NOT VALUE -";

        public bool IsEditable { get; }

        public ObservableCollection<string> Values { get; }

        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                RaisePropertyChanged(nameof(Value));
            }
        }

        public AttributeComboBoxModel(TypeInfo typeInfo, IAttribute attribute, AttrXml attrXml)
        {
            TypeInfo = typeInfo;
            Attribute = attribute;
            
            Values = new ObservableCollection<string>(attrXml.Items);
            Values.Insert(0, NONE);
            IsEditable = attrXml.IsEditable;
            
            // The placeholder shifted every item by one, so the index needs +1. DefaultItemIndex 0
            // selects the first real item, and -1 selects the placeholder.
            Value = Values[attrXml.DefaultItemIndex + 1];
        }

        public bool BeFiltered(IDataObject dataObject)
        {
            if (NONE.Equals(_value))
                return true;

            // An object without this attribute is excluded.
            return dataObject.Attributes.TryGetValue(Attribute.Name, out var value) && value.ToString().Equals(_value);
        }

        public bool GetJsonValue(out string value)
        {
            value = _value;
            return !NONE.Equals(_value);
        }
        public void SetJsonValue(string value) =>
            Value = string.IsNullOrWhiteSpace(value) ? NONE : value;
    }
}
