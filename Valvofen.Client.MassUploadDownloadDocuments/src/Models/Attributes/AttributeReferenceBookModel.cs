/*
 * Filter model for a reference-book attribute that points at other data objects. The object's
 * attribute is read as a string array of Guid text, and it passes when any entry equals the
 * selected object's Id. The text form is that Id. SetJsonValue loads the object asynchronously, so
 * Value is set only after the load finishes.
 */
using System;
using System.Linq;
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.Loaders;
using Prism.Mvvm;

namespace Valvofen.Client.MassUploadDownloadDocuments.Models.Attributes
{
    public class AttributeReferenceBookModel : BindableBase, IAttributeModel
    {
        private readonly IObjectsRepository _repository;
        public TypeInfo TypeInfo { get; }
        public IAttribute Attribute { get; }

        private IDataObject _value;
        public IDataObject Value
        {
            get => _value;
            set
            {
                _value = value;
                RaisePropertyChanged(nameof(Value));
            }
        }

        public AttributeReferenceBookModel(TypeInfo typeInfo, IAttribute attribute, IObjectsRepository repository)
        {
            _repository = repository;
            TypeInfo = typeInfo;
            Attribute = attribute;
        }

        public bool BeFiltered(IDataObject dataObject)
        {
            if (_value == null)
                return true;

            if (dataObject.Attributes.TryGetValue(Attribute.Name, out var value))
                return ((string[]) value).Any(v => _value.Id.Equals(Guid.Parse(v)));

            return false;
        }
        public bool GetJsonValue(out string value)
        {
            value = _value?.Id.ToString();
            return _value != null;
        }
        /// <summary>
        /// This is async void, so the call returns before loading ends. Value changes later and
        /// raises PropertyChanged, and the caller cannot await it or catch its exceptions.
        /// </summary>
        public async void SetJsonValue(string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                var dataObjects = await new DataObjectLoader(_repository).Load(Guid.Parse(value));
                // Keeps the first loaded object, or null when nothing was found.
                Value = dataObjects.FirstOrDefault();
            }
            else
                Value = null;
        }
    }
}
