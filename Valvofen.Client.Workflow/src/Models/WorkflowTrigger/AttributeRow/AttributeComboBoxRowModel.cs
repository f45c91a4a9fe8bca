/*
 * Row model for a string attribute whose configuration lists fixed choices. An extra placeholder
 * entry sits at the top of the list and stands for no value. When saved to JSON, the placeholder
 * becomes null, and any other choice is kept as its text.
 */
using System;
using System.Collections.ObjectModel;
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.Models.Xml;
using Prism.Mvvm;

namespace Valvofen.Client.Workflow.Models.WorkflowTrigger.AttributeRow
{
    public class AttributeComboBoxRowModel: BindableBase, IAttributeComboBoxRowModel, IAttributeRowModel
    {
        private const string NONE = "- NOT VALUE -";
        public IAttribute Attribute { get; }
        public bool IsEditable { get; }
        public ObservableCollection<string> Values { get; }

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

        public AttributeComboBoxRowModel(IAttribute attribute, AttrXml attrXml)
        {
            Attribute = attribute;
            Values = new ObservableCollection<string>(attrXml.Items);
            // Inserting the placeholder at index 0 moves every configured item up by one.
            Values.Insert(0, NONE);
            IsEditable = attrXml.IsEditable;
            // Because of that shift, DefaultItemIndex 0 selects the first configured item, and -1
            // selects the placeholder.
            Value = Values[attrXml.DefaultItemIndex + 1];
        }

        public string GetValueToSaveInJson()
        {
            return NONE.Equals(_value) ? null : _value;
        }

        public void SetValue(string value)
        {
            Value = value;
        }
    }
}
