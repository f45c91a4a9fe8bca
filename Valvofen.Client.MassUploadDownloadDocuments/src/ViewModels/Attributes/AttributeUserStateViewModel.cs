/*
 * Presents a user-state attribute as a selectable list: Values is the model's collection of
 * states, and SelectedValue reads and writes the model's chosen state.
 */
using System;
using System.Collections.ObjectModel;
using Ascon.Pilot.SDK;
using Valvofen.Client.MassUploadDownloadDocuments.Models;
using Valvofen.Client.MassUploadDownloadDocuments.Models.Attributes;
using Prism.Commands;
using Prism.Mvvm;

namespace Valvofen.Client.MassUploadDownloadDocuments.ViewModels.Attributes
{
    public class AttributeUserStateViewModel : BindableBase, IAttributeViewModel
    {
        private readonly AttributeUserStateModel _model;
        public AttributeUserStateViewModel(AttributeUserStateModel model, FilterModel filterModel)
        {
            _model = model;
            // Whatever property the model reports, only SelectedValue is re-raised, so a changed
            // Values reference is not announced through this handler.
            _model.PropertyChanged += (sender, args) => { RaisePropertyChanged(nameof(SelectedValue)); };

            ToColumnCommand = new DelegateCommand(() => { filterModel.Columns.Add(_model.TypeInfo.Type, _model.Attribute); },
                () => _model.TypeInfo.AvailableAsColumns);
        }

        public string Title => _model.Attribute.Title;

        public bool IsEnabledFilter => _model.TypeInfo.IsEnabledFilters;

        /// <summary>
        /// The model's collection instance is returned directly, so items added or removed there
        /// appear in the list through its own change notifications.
        /// </summary>
        public ObservableCollection<IUserState> Values => _model.Values;

        public IUserState SelectedValue
        {
            get => _model.Value;
            set => _model.Value = value;
        }
        public DelegateCommand ToColumnCommand { get; }
    }
}
