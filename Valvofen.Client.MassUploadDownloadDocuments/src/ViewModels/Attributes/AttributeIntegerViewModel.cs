/*
 * Exposes an integer attribute filter whose Value is a nullable long passed straight through to
 * AttributeIntegerModel; ToColumnCommand adds the attribute to the filter's columns when the type
 * allows columns.
 */
using System;
using Valvofen.Client.MassUploadDownloadDocuments.Models;
using Valvofen.Client.MassUploadDownloadDocuments.Models.Attributes;
using Prism.Commands;
using Prism.Mvvm;

namespace Valvofen.Client.MassUploadDownloadDocuments.ViewModels.Attributes
{
    public class AttributeIntegerViewModel : BindableBase, IAttributeViewModel
    {
        private readonly AttributeIntegerModel _model;
        public AttributeIntegerViewModel(AttributeIntegerModel model, FilterModel filterModel)
        {
            _model = model;
            // Model property changes are forwarded by name, so a change to the model's Value
            // refreshes the bound Value here.
            _model.PropertyChanged += (sender, args) => { RaisePropertyChanged(args.PropertyName); };

            ToColumnCommand = new DelegateCommand(() => { filterModel.Columns.Add(_model.TypeInfo.Type, _model.Attribute); },
                () => _model.TypeInfo.AvailableAsColumns);
        }

        public string Title => _model.Attribute.Title;

        public bool IsEnabledFilter => _model.TypeInfo.IsEnabledFilters;

        public long? Value
        {
            get => _model.Value;
            set => _model.Value = value;
        }
        public DelegateCommand ToColumnCommand { get; }
    }
}
