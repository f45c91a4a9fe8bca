/*
 * Presents a reference-book attribute row whose Value is an IDataObject held by the model. Select
 * reuses the model's own command, while Reset clears the value by assigning null through the
 * model, so the change returns as a forwarded notification. Notifications keep their property
 * names.
 */
using System.Windows.Media;
using Ascon.Pilot.SDK;
using Ascon.Pilot.Theme;
using Valvofen.Client.Workflow.Enums;
using Valvofen.Client.Workflow.Models.WorkflowTrigger.AttributeRow;
using Prism.Commands;
using Prism.Mvvm;

namespace Valvofen.Client.Workflow.ViewModels.WorkflowTrigger.AttributeRow
{
    public class AttributeReferenceBookRowViewModel : BindableBase, IAttributeReferenceBookRowModel, IAttributeRowViewModel
    {
        private readonly AttributeReferenceBookRowModel _model;
        /// <summary>
        /// Both icons are static and read from the theme's Icons singleton on each access, so every
        /// row shares them.
        /// </summary>
        public static ImageSource SelectIcon => Icons.Instance.FolderIcon;
        public static ImageSource DeleteIcon => Icons.Instance.DeleteIcon;
        public WorkflowTriggerShowModes ShowMode { get; }

        public IDataObject Value
        {
            get => _model.Value;
            set => _model.Value = value;
        }

        public string Header => _model.Attribute.Title;

        public DelegateCommand Select => _model.Select;

        public DelegateCommand Reset { get; }

        public AttributeReferenceBookRowViewModel(AttributeReferenceBookRowModel attributeReferenceBookRowModel, WorkflowTriggerShowModes showMode)
        {
            _model = attributeReferenceBookRowModel;
            ShowMode = showMode;
            _model.PropertyChanged += (sender, args) => { RaisePropertyChanged(args.PropertyName); };
            Reset = new DelegateCommand(() => { _model.Value = null; });
        }
    }
}
