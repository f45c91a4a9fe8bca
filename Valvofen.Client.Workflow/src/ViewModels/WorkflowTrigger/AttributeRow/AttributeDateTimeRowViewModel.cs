/*
 * Presents a nullable date attribute row, reading and writing Value directly on the model and
 * taking its header from the attribute title. Model change notifications are re-raised with the
 * same property name so bindings on this view model refresh; ShowMode is fixed at construction.
 */
using System;
using Valvofen.Client.Workflow.Enums;
using Valvofen.Client.Workflow.Models.WorkflowTrigger.AttributeRow;
using Prism.Mvvm;

namespace Valvofen.Client.Workflow.ViewModels.WorkflowTrigger.AttributeRow
{
    public class AttributeDateTimeRowViewModel : BindableBase, IAttributeGenericRowModel<DateTime?>, IAttributeRowViewModel
    {
        private readonly AttributeDateTimeRowModel _model;

        public WorkflowTriggerShowModes ShowMode { get; }

        public DateTime? Value
        {
            get => _model.Value;
            set => _model.Value = value;
        }

        public string Header => _model.Attribute.Title;

        public AttributeDateTimeRowViewModel(AttributeDateTimeRowModel attributeDateTimeRowModel, WorkflowTriggerShowModes showMode)
        {
            _model = attributeDateTimeRowModel;
            ShowMode = showMode;
            _model.PropertyChanged += (sender, args) => { RaisePropertyChanged(args.PropertyName); };
        }
    }
}
