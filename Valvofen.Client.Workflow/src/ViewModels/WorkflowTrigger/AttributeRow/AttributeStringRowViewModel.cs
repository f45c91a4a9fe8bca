/*
 * Presents a text attribute row, reading and writing Value directly on the model and taking its
 * header from the attribute title. Model change notifications are re-raised with the same property
 * name so bindings on this view model refresh; ShowMode is fixed at construction.
 */
using Valvofen.Client.Workflow.Enums;
using Valvofen.Client.Workflow.Models.WorkflowTrigger.AttributeRow;
using Prism.Mvvm;

namespace Valvofen.Client.Workflow.ViewModels.WorkflowTrigger.AttributeRow
{
    public class AttributeStringRowViewModel : BindableBase, IAttributeGenericRowModel<string>, IAttributeRowViewModel
    {
        private readonly AttributeStringRowModel _model;

        public WorkflowTriggerShowModes ShowMode { get; }

        public string Value
        {
            get => _model.Value; 
            set => _model.Value = value;
        }

        public string Header => _model.Attribute.Title;

        public AttributeStringRowViewModel(AttributeStringRowModel attributeStringRowModel, WorkflowTriggerShowModes showMode)
        {
            _model = attributeStringRowModel;
            ShowMode = showMode;
            _model.PropertyChanged += (sender, args) => { RaisePropertyChanged(args.PropertyName); };
        }
    }
}
