/*
 * Describes one Excel export column as a pair of a platform type and one of its attributes. Each
 * column has a display caption and sort settings that notify WPF bindings when they change. Each
 * instance keeps a reference to the collection that created it, so it can remove itself. Its
 * equality rests on a random per-instance Guid, not on the type and attribute, so two columns for
 * the same attribute stay distinct items.
 */
using System;
using Ascon.Pilot.SDK;
using Valvofen.Client.MassUploadDownloadDocuments.Enums;
using Prism.Mvvm;

namespace Valvofen.Client.MassUploadDownloadDocuments.Models
{
    public class ExcelColumnSettingsModel :BindableBase
    {
        private ExcelColumnSettingsObservableCollection _collection;
        /// <summary>
        /// This is the identity key for Equals and GetHashCode; it is created fresh for each
        /// instance, so the collection's Remove finds this exact object and no other.
        /// </summary>
        private readonly Guid _guid = Guid.NewGuid();

        private SortDirections _sortDirection;
        public IType Type { get; }
        public IAttribute Attribute { get; }

        /// <summary>
        /// For example, a type titled Drawing and an attribute titled Code give Drawing.Code, which
        /// the constructor uses as the default caption.
        /// </summary>
        public string AttributeName => Type.Title + "." + Attribute.Title;

        private string _attributeDisplay;
        public string AttributeDisplay
        {
            get => _attributeDisplay;
            set
            {
                _attributeDisplay = value;
                RaisePropertyChanged(nameof(AttributeDisplay));
            }
        }

        private int? _sortNumber;
        public int? SortNumber
        {
            get => _sortNumber;
            set
            {
                _sortNumber = value;
                RaisePropertyChanged(nameof(SortNumber));
            }
        }

        public SortDirections SelectedSortDirection
        {
            get => _sortDirection;
            set
            {
                _sortDirection = value;
                RaisePropertyChanged(nameof(SelectedSortDirection));
            }
        }

        public ExcelColumnSettingsModel(ExcelColumnSettingsObservableCollection collection, IType type, IAttribute attribute)
        {
            _collection = collection;
            Type = type;
            Attribute = attribute;
            AttributeDisplay = AttributeName;
            SelectedSortDirection = SortDirections.None;
        }

        /// <summary>
        /// Метод удаления себя из коллекции.
        /// </summary>
        /// <returns>False - если объекта с таким индексом в коллекции нет. True - объект удалён.</returns>
        public bool Remove()
        {
            // The owner reference is cleared only on success, which detaches the model from its
            // collection.
            if (_collection.Remove(this))
            {
                _collection = null;
                return true;
            }
            return false;
        }

        public bool Equals(ExcelColumnSettingsModel other) => other != null && _guid.Equals(other._guid);

        public override bool Equals(object obj) => Equals(obj as ExcelColumnSettingsModel);

        public override int GetHashCode() => _guid.GetHashCode();
    }
}
