/*
 * Exposes a date-range filter attribute to the view. StartDate and EndDate read and write straight
 * through to the shared AttributeDateTimeModel, and ToColumnCommand adds the attribute as a column
 * of the filter's result.
 */
using System;
using Valvofen.Client.MassUploadDownloadDocuments.Models;
using Valvofen.Client.MassUploadDownloadDocuments.Models.Attributes;
using Prism.Commands;
using Prism.Mvvm;

namespace Valvofen.Client.MassUploadDownloadDocuments.ViewModels.Attributes
{
    public class AttributeDateTimeViewModel : BindableBase, IAttributeViewModel
    {
        private readonly AttributeDateTimeModel _model;

        public AttributeDateTimeViewModel(AttributeDateTimeModel model, FilterModel filterModel)
        {
            _model = model;
            // Model change notifications are re-raised under the same name, so bindings refresh
            // only while the model's property names match StartDate and EndDate here.
            _model.PropertyChanged += (sender, args) => { RaisePropertyChanged(args.PropertyName); };

            // The command adds the owning type and this attribute to filterModel.Columns and is
            // executable only while the type info reports AvailableAsColumns.
            ToColumnCommand = new DelegateCommand(() => { filterModel.Columns.Add(_model.TypeInfo.Type, _model.Attribute); },
                () => _model.TypeInfo.AvailableAsColumns);
        }

        public string Title => _model.Attribute.Title;

        public bool IsEnabledFilter => _model.TypeInfo.IsEnabledFilters;

        public DateTime? StartDate
        {
            get => _model.StartDate;
            set => _model.StartDate = value;
        }

        public DateTime? EndDate
        {
            get => _model.EndDate;
            set => _model.EndDate = value;
        }
        public DelegateCommand ToColumnCommand { get; }
    }
}
