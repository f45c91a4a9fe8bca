/*
 * Holds the filter choices for the distribution matrix: the lists of types and templates that rows
 * register, and the type and template currently selected. The selection lives in a committed copy
 * and, between BeginEdit and EndEdit, in a separate working copy, so a dialog can change filters
 * and then apply or discard them. Every getter and setter picks the working copy while editing and
 * the committed copy otherwise. BeginEdit and EndEdit notify both selected properties so bound
 * views show the copy now in use.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Ascon.Pilot.SDK;
using Prism.Mvvm;

namespace Valvofen.Client.Workflow.Models.DistributionMatrix
{
    public class DmFiltersCache : BindableBase, IFiltersCache, IDmFiltersCacheActions
    {
        /// <summary>
        /// Shared by every instance; Contains uses it to decide whether a template is already
        /// listed.
        /// </summary>
        private static readonly IDataObjectComparer _dataObjectComparer = new IDataObjectComparer();
        private static readonly ITypeComparer _typeComparer = new ITypeComparer();

        public ObservableCollection<IType> Types { get; } = new ObservableCollection<IType>();

        public ObservableCollection<IDataObject> Templates { get; } = new ObservableCollection<IDataObject>();

        
        /// <summary>
        /// Committed selection; replaced by the working copy when EndEdit applies.
        /// </summary>
        private DmSelectedFiltersCache _current = new DmSelectedFiltersCache();
        /// <summary>
        /// Working copy; exists only between BeginEdit and EndEdit and is null otherwise.
        /// </summary>
        private DmSelectedFiltersCache _edit;
        private bool _isEdit;

        /// <see cref="DmSelectedFiltersCache.SelectedType"/>
        public IType SelectedType
        {
            get => _isEdit ? _edit.SelectedType : _current.SelectedType;
            set
            {
                if (_isEdit)
                    _edit.SelectedType = value;
                else
                    _current.SelectedType= value;
                RaisePropertyChanged();
            }
        }

        /// <see cref="DmSelectedFiltersCache.SelectedTemplate"/>
        public IDataObject SelectedTemplate
        {
            get => _isEdit ? _edit.SelectedTemplate : _current.SelectedTemplate;
            set
            {
                if (_isEdit)
                    _edit.SelectedTemplate = value;
                else
                    _current.SelectedTemplate= value;
                RaisePropertyChanged();
            }
        }

        /// <inheritdoc />
        public void BeginEdit()
        {
            // A second BeginEdit keeps the existing working copy instead of discarding edits made
            // so far.
            if (_isEdit) return;
            _isEdit = true;
            // The clone copies only the two references, so editing the copy leaves the committed
            // selection unchanged until EndEdit(true).
            _edit = (DmSelectedFiltersCache)_current.Clone();
            AllPropertyChanged();
        }
        
        /// <inheritdoc />
        public void EndEdit(bool isApply)
        {
            if (!_isEdit) return;
            _isEdit = false;
            if (isApply)
                _current = _edit;
            _edit = null;
            AllPropertyChanged();
        }

        private void AllPropertyChanged()
        {
            RaisePropertyChanged(nameof(SelectedType));
            RaisePropertyChanged(nameof(SelectedTemplate));
        }

        /// <inheritdoc />
        public void Reset()
        {
            // Goes through the setters, so during an edit only the working copy is cleared and
            // each property raises its notification.
            SelectedType = null;
            SelectedTemplate = null;
        }
        
        /// <inheritdoc />
        public void AddType(IType type)
        {
            // Null and already listed types are skipped, so rows of the same type add it only
            // once.
            if (type != null && !Types.Contains(type, _typeComparer))
                Types.Add(type);
        }
        
        /// <inheritdoc />
        public void AddTemplate(IDataObject template)
        {
            if (template != null && !Templates.Contains(template, _dataObjectComparer))
                Templates.Add(template);
        }
    }
}
