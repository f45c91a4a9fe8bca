/*
 * Lets the user pick an organisational unit as a filter value through a dialog from FilterService,
 * clear it again, or add the attribute as a column. The chosen unit lives in
 * AttributeOrgUnitModel, and the view shows the model's DisplayValue.
 */
using System.Linq;
using System.Windows.Media;
using Ascon.Pilot.Theme;
using Valvofen.Client.MassUploadDownloadDocuments.Models;
using Valvofen.Client.MassUploadDownloadDocuments.Models.Attributes;
using Valvofen.Client.MassUploadDownloadDocuments.Services;
using Prism.Commands;
using Prism.Mvvm;

namespace Valvofen.Client.MassUploadDownloadDocuments.ViewModels.Attributes
{
    /// <summary>
    /// Attribute OrgUnit ViewModel
    /// </summary>
    public class AttributeOrgUnitViewModel : BindableBase, IAttributeViewModel
    {
        private readonly AttributeOrgUnitModel _model;

        public AttributeOrgUnitViewModel(AttributeOrgUnitModel model, FilterModel filterModel, FilterService filterService)
        {
            _model = model;
            _model.PropertyChanged += (sender, args) => { RaisePropertyChanged(args.PropertyName); };

            ToColumnCommand = new DelegateCommand(() => { filterModel.Columns.Add(_model.TypeInfo.Type, _model.Attribute); },
                () => _model.TypeInfo.AvailableAsColumns);

            ShowOrgUnitDialogCommand = new DelegateCommand(() =>
            {
                // The model changes only when the dialog returns true; then only the first
                // selected unit is kept, and an empty selection sets the value to its default.
                if (filterService.ShowOrgUnitDialog(out var units))
                {
                    _model.Value = units.FirstOrDefault();
                }
            });

            ResetValueCommand = new DelegateCommand(() =>
            {
                // Clearing sets the model value to null; the display text then depends on the
                // model's DisplayValue for that case.
                _model.Value = null;
            });
        }

        #region Properties

        /// <summary>
        /// Icons are static and read from the shared Pilot theme instance, so every row uses the
        /// same images.
        /// </summary>
        public static ImageSource SelectIcon => Icons.Instance.FolderIcon;
        public static ImageSource DeleteIcon => Icons.Instance.DeleteIcon;

        public string Title => _model.Attribute.Title;

        public bool IsEnabledFilter => _model.TypeInfo.IsEnabledFilters;

        /// <summary>
        /// Read-only; it updates in the view when the model raises PropertyChanged for
        /// DisplayValue.
        /// </summary>
        public string DisplayValue => _model.DisplayValue;


        #endregion

        #region Commands

        public DelegateCommand ToColumnCommand { get; }

        public DelegateCommand ShowOrgUnitDialogCommand { get; }

        public DelegateCommand ResetValueCommand { get; }
        #endregion
    }
}
