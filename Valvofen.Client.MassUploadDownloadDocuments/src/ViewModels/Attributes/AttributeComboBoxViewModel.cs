/*
 * Wraps a combo-box attribute model for the filter view. Title, filter enablement, choice list and
 * editability are read straight from the model, and the selected value is written back into it.
 * ToColumnCommand adds this attribute to the filter model's export columns, and it is enabled only
 * when the attribute's type allows columns.
 */
using Valvofen.Client.MassUploadDownloadDocuments.Models;
using Valvofen.Client.MassUploadDownloadDocuments.Models.Attributes;
using Prism.Commands;
using Prism.Mvvm;
using System.Collections.ObjectModel;

namespace Valvofen.Client.MassUploadDownloadDocuments.ViewModels.Attributes
{
    public class AttributeComboBoxViewModel : BindableBase, IAttributeViewModel
    {
        private readonly AttributeComboBoxModel _model;
        public string Title => _model.Attribute.Title;
        public bool IsEnabledFilter => _model.TypeInfo.IsEnabledFilters;
        public ObservableCollection<string> Values => _model.Values;
        public bool IsEditable => _model.IsEditable;
        public string SelectedValue
        {
            get => _model.Value;
            set => _model.Value = value;
        }

        #region Binding команд
        public DelegateCommand ToColumnCommand { get; }
        #endregion

        public AttributeComboBoxViewModel(AttributeComboBoxModel model, FilterModel filterModel)
        {
            _model = model;
            // Every model change is re-raised under SelectedValue, whatever property name the
            // model reported, so the combo box re-reads the value on any model update.
            _model.PropertyChanged += (sender, args) => RaisePropertyChanged(nameof(SelectedValue));

            ToColumnCommand = new DelegateCommand(() => filterModel.Columns.Add(_model.TypeInfo.Type,
                _model.Attribute), () => _model.TypeInfo.AvailableAsColumns);
        }
    }
}
