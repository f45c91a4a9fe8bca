/*
 * Exposes a nullable double attribute model to the filter view. Value reads and writes go straight
 * to the model, and the model's change notifications are re-raised under their own names, so the
 * binding to Value refreshes when the model raises Value. ToColumnCommand appends the attribute's
 * type and attribute to the filter's column list.
 */
using System;
using Ascon.Pilot.SDK;
using Valvofen.Client.MassUploadDownloadDocuments.Models;
using Valvofen.Client.MassUploadDownloadDocuments.Models.Attributes;
using Valvofen.Client.MassUploadDownloadDocuments.Properties;
using Prism.Commands;
using Prism.Mvvm;
using System.Windows;

namespace Valvofen.Client.MassUploadDownloadDocuments.ViewModels.Attributes
{
    public class AttributeDoubleViewModel : BindableBase, IAttributeViewModel
    {
        private readonly AttributeDoubleModel _model;
        public string Title => _model.Attribute.Title;
        public bool IsEnabledFilter => _model.TypeInfo.IsEnabledFilters;
        public double? Value
        {
            get => _model.Value;
            set => _model.Value = value;
        }

        #region Binding команд
        public DelegateCommand ToColumnCommand { get; }
        #endregion

        public AttributeDoubleViewModel(AttributeDoubleModel model, FilterModel filterModel)
        {
            _model = model;
            // The model's property names are forwarded unchanged, so they must match this class's
            // property names for the view to refresh.
            _model.PropertyChanged += (sender, args) => RaisePropertyChanged(args.PropertyName);

            ToColumnCommand = new DelegateCommand(() => filterModel.Columns.Add(_model.TypeInfo.Type, _model.Attribute), 
                () => _model.TypeInfo.AvailableAsColumns);
        }
    }
}
