/*
 * Filter model for an organisation-unit attribute. The object's attribute is expected to be an int
 * array of unit ids, and it passes when the array holds the selected unit's id. Setting Value also
 * looks up the unit's person through the repository, and DisplayValue uses that person. The text
 * form is the unit id, and SetJsonValue turns it back into a unit through the repository.
 */
using System;
using System.Linq;
using Ascon.Pilot.SDK;
using Prism.Mvvm;

namespace Valvofen.Client.MassUploadDownloadDocuments.Models.Attributes
{
    public class AttributeOrgUnitModel : BindableBase, IAttributeModel
    {
        private readonly IObjectsRepository _objectsRepository;
        private IOrganisationUnit _organisationUnit;
        private IPerson _person;
        public TypeInfo TypeInfo { get; }
        public IAttribute Attribute { get; }

        public IOrganisationUnit Value
        {
            get => _organisationUnit;
            set
            {
                _organisationUnit = value;
                RaisePropertyChanged(nameof(Value));
                // When Value is set to null, the previous person stays in _person. DisplayValue
                // still returns empty text because it tests _organisationUnit first.
                if (_organisationUnit != null)
                    _person = _objectsRepository.GetPerson(_organisationUnit.Person());
                RaisePropertyChanged(nameof(DisplayValue));
            }
        }
        
        /// <summary>
        /// Gives "Person (Title)", and falls back to ActualName when DisplayName is blank. Example:
        /// DisplayName "" and ActualName "Lee" with title "Design" gives "Lee (Design)".
        /// </summary>
        public string DisplayValue => _organisationUnit == null
            ? string.Empty
            : $@"{(string.IsNullOrWhiteSpace(_person?.DisplayName) ? _person?.ActualName : _person.DisplayName)} " +
              $@"({_organisationUnit?.Title})";

        public AttributeOrgUnitModel(TypeInfo typeInfo, IAttribute attribute, IObjectsRepository objectsRepository)
        {
            TypeInfo = typeInfo;
            Attribute = attribute;
            _objectsRepository = objectsRepository;
        }

        public bool BeFiltered(IDataObject dataObject)
        {
            if (_organisationUnit == null)
                return true;
            
            if (!dataObject.Attributes.TryGetValue(Attribute.Name, out var value))
                return false;

            // Any attribute value other than an int array excludes the object.
            if (value is int[] dValue)
                return dValue.Contains(_organisationUnit.Id);

            return false;
        }
        public bool GetJsonValue(out string value)
        {
            value = _organisationUnit?.Id.ToString();
            return _organisationUnit != null;
        }
        public void SetJsonValue(string value)
        {
            // An id that is not numeric clears the filter; a numeric id is resolved to a unit by
            // the repository.
            if (int.TryParse(value, out var newValue))
                Value = _objectsRepository.GetOrganisationUnit(newValue);
            else
                Value = null;
        }
    }
}
