/*
 * Row model for an attribute that points to an object in a reference book. The Select command
 * opens the service's reference-book dialog, configured from the attribute, and keeps the first
 * object chosen. In JSON the value is saved as the object's Id. It is restored by loading the
 * object with that Id through the service's repository.
 */
using System;
using System.Linq;
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.Models.Xml;
using Valvofen.Client.Workflow.Services;
using Prism.Commands;
using Prism.Mvvm;

namespace Valvofen.Client.Workflow.Models.WorkflowTrigger.AttributeRow
{
	public class AttributeReferenceBookRowModel : BindableBase, IAttributeReferenceBookRowModel, IAttributeRowModel
    {
        public IAttribute Attribute { get; }

        private readonly WorkflowTriggerService _service;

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

        public DelegateCommand Select { get; }

        public AttributeReferenceBookRowModel(WorkflowTriggerService service, IAttribute attribute)
        {
            Attribute = attribute;
            _service = service;

            Select = new DelegateCommand(() =>
            {
                var dialogArgs = ConfigurationXml.Deserialize(attribute.Configuration2());
                if (_service.ShowReferenceBookDialog(dialogArgs, out var dataObjects))
                {
                    // First needs at least one object in the result whenever the dialog returns
                    // true.
                    Value = dataObjects.First();
                }
            });
        }

        public string GetValueToSaveInJson()
        {
            return _value?.Id.ToString();
        }

        /// <summary>
        /// Because this method is async void, it returns before the load finishes, and Value
        /// changes later. An exception from Guid.Parse or from the load is not passed back to the
        /// caller.
        /// </summary>
        public async void SetValue(string value)
        {
            var dataObjectLoader = new Client.Base.Loaders.DataObjectLoader(_service.ObjectsRepository);
            var dataObjects = await dataObjectLoader.Load(Guid.Parse(value));

            // When the loader finds no object, Value becomes null.
            Value = dataObjects.FirstOrDefault();
        }
    }
}
