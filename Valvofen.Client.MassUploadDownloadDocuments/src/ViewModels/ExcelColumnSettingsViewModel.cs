/*
 * Wraps an ExcelColumnSettingsModel as one row of the column settings grid. The attribute name,
 * display text, sort number and sort direction read from the model, and the model's
 * PropertyChanged events are raised again under the same names, so the bindings see changes
 * however they are made. The commands cycle the sort direction and ask the model to remove itself.
 * Equality and the hash code come from the model, so two view models over equal models are equal.
 */
using System;
using Valvofen.Client.MassUploadDownloadDocuments.Enums;
using Valvofen.Client.MassUploadDownloadDocuments.Models;
using Prism.Commands;
using Prism.Mvvm;

namespace Valvofen.Client.MassUploadDownloadDocuments.ViewModels
{
    public class ExcelColumnSettingsViewModel : BindableBase, IEquatable<ExcelColumnSettingsViewModel>
    {
        private readonly ExcelColumnSettingsModel _model;

        public string AttributeName => _model.AttributeName;

        public string AttributeDisplay
        {
            get => _model.AttributeDisplay;
            set => _model.AttributeDisplay = value;
        }

        public int? SortNumber
        {
            get => _model.SortNumber;
            set => _model.SortNumber = value;
        }

        public SortDirections SelectedSortDirection => _model.SelectedSortDirection;

        /// <summary>
        /// State used only for display: FilterWindow sets it to highlight the row under the mouse
        /// while dragging. It is not stored in the model.
        /// </summary>
        private bool _isMousePositionWhenDragging;

        public bool IsMousePositionWhenDragging
        {
            get => _isMousePositionWhenDragging;
            set
            {
                _isMousePositionWhenDragging = value;
                RaisePropertyChanged();
            }
        }

        public DelegateCommand ChangeSortDirectionCommand { get; }

        public DelegateCommand RemoveCommand { get; }

        public ExcelColumnSettingsViewModel(ExcelColumnSettingsModel model)
        {
            _model = model;

            // Relays every model change, including the ones these commands cause, so
            // SelectedSortDirection and the other pass-through properties refresh in the view.
            _model.PropertyChanged += (sender, args) => { RaisePropertyChanged(args.PropertyName); };

            // Cycles None → Ascending → Descending → None. Any other value falls to the last
            // branch and becomes None.
            ChangeSortDirectionCommand = new DelegateCommand(() =>
            {
                if (SelectedSortDirection == SortDirections.None)
                {
                    _model.SelectedSortDirection = SortDirections.Ascending;
                }
                else if (SelectedSortDirection == SortDirections.Ascending)
                {
                    _model.SelectedSortDirection = SortDirections.Descending;
                }
                else
                {
                    _model.SelectedSortDirection = SortDirections.None;
                }
            });
            
            // The model performs the removal itself, and this view model holds no list to update.
            RemoveCommand = new DelegateCommand(() => { _model.Remove(); });
        }

        /// <summary>
        /// Compares the wrapped models rather than references, so lookups in collections match any
        /// view model wrapping an equal model.
        /// </summary>
        public bool Equals(ExcelColumnSettingsViewModel other)
        {
            return other != null && _model.Equals(other._model);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ExcelColumnSettingsViewModel);
        }

        public override int GetHashCode()
        {
            return _model.GetHashCode();
        }
    }
}
