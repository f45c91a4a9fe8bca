/*
 * Presents a combo-box attribute row: the header comes from the attribute title, Values and
 * IsEditable pass through from the model, and the selected Value is read and written directly on
 * the model. Model PropertyChanged events are re-raised under the same name so bindings on this
 * view model refresh, and ShowMode is fixed at construction.
 */
using System.Collections.ObjectModel;
using Valvofen.Client.Workflow.Enums;
using Valvofen.Client.Workflow.Models.WorkflowTrigger.AttributeRow;
using Prism.Mvvm;

namespace Valvofen.Client.Workflow.ViewModels.WorkflowTrigger.AttributeRow
{
    public class AttributeComboBoxRowViewModel : BindableBase, IAttributeComboBoxRowModel, IAttributeRowViewModel
    {
        private readonly AttributeComboBoxRowModel _model;

        public WorkflowTriggerShowModes ShowMode { get; }

        public bool IsEditable => _model.IsEditable;

        public ObservableCollection<string> Values => _model.Values;

        public string Value
        {
            get => _model.Value;
            set => _model.Value = value;
        }

        public string Header => _model.Attribute.Title;

        public AttributeComboBoxRowViewModel(AttributeComboBoxRowModel attributeComboBoxRowModel, WorkflowTriggerShowModes showMode)
        {
            _model = attributeComboBoxRowModel;
            ShowMode = showMode;
            _model.PropertyChanged += (sender, args) => { RaisePropertyChanged(args.PropertyName); };
        }
    }
}
