/*
 * Binds a reference-book attribute to the filter view. The view shows only the display name of the
 * chosen element and lets the user pick or clear it. Picking goes through the filter service's
 * reference-book dialog, and the model holds the chosen element. The model's change notifications
 * are forwarded by name, so the Value text updates. The column command adds the attribute to the
 * filter's export columns when its type allows it.
 */
using System;
using System.Linq;
using Ascon.Pilot.SDK;
using Valvofen.Client.MassUploadDownloadDocuments.Models;
using Valvofen.Client.MassUploadDownloadDocuments.Models.Attributes;
using Valvofen.Client.MassUploadDownloadDocuments.Properties;
using Valvofen.Client.MassUploadDownloadDocuments.Services;
using Prism.Commands;
using Prism.Mvvm;
using System.Windows;
using System.Windows.Media;

namespace Valvofen.Client.MassUploadDownloadDocuments.ViewModels.Attributes
{
    public class AttributeReferenceBookViewModel : BindableBase, IAttributeViewModel
    {
        private readonly AttributeReferenceBookModel _model;

        /// <summary>
        /// Static, so every instance shows the same theme icons on its pick and clear buttons.
        /// </summary>
        public static ImageSource SelectIcon => Ascon.Pilot.Theme.Icons.Instance.FolderIcon;
        public static ImageSource DeleteIcon => Ascon.Pilot.Theme.Icons.Instance.DeleteIcon;

        public string Title => _model.Attribute.Title;
        public bool IsEnabledFilter => _model.TypeInfo.IsEnabledFilters;
        /// <summary>
        /// Null when nothing is chosen, so the text box shows empty.
        /// </summary>
        public string Value => _model.Value?.DisplayName;

        #region Binding команд
        public DelegateCommand ToColumnCommand { get; }
        public DelegateCommand ShowReferenceBookDialogCommand { get; }
        public DelegateCommand ResetValueCommand { get; }
        #endregion
        public AttributeReferenceBookViewModel(AttributeReferenceBookModel model, FilterModel filterModel, FilterService filterService)
        {
            _model = model;
            _model.PropertyChanged += (sender, args) => RaisePropertyChanged(args.PropertyName);

            ToColumnCommand = new DelegateCommand(() => filterModel.Columns.Add(_model.TypeInfo.Type, _model.Attribute),
                () => _model.TypeInfo.AvailableAsColumns);

            ShowReferenceBookDialogCommand = new DelegateCommand(() =>
                {
                    // When the dialog is cancelled, the current value is left as it was.
                    if (filterService.ShowReferenceBookDialog(_model.Attribute, out var result))
                    {
                        // Only the first returned element is kept. An empty result stores the
                        // default, the same as ResetValueCommand does.
                        _model.Value = result.FirstOrDefault();
                    }
                });

            ResetValueCommand = new DelegateCommand(() => _model.Value = null);
        }
    }
}
