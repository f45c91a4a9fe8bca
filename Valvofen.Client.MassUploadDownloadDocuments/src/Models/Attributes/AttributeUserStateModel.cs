/*
 * Filter model for a user-state attribute. It offers a placeholder state with an empty Id,
 * followed by every state the repository marks as not deleted. With no selection, or with the
 * placeholder selected, every object passes. Otherwise the object's stored Guid must equal the
 * selected state's Id. The text form uses the state's Name, not its Id.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Ascon.Pilot.SDK;
using Prism.Mvvm;

namespace Valvofen.Client.MassUploadDownloadDocuments.Models.Attributes
{
    public class AttributeUserStateModel : BindableBase, IAttributeModel
    {
        public TypeInfo TypeInfo { get; }
        public IAttribute Attribute { get; }

        private IUserState _value;

        public ObservableCollection<IUserState> Values { get; }

        public IUserState Value
        {
            get => _value;
            set
            {
                _value = value;
                RaisePropertyChanged(nameof(Value));
            }
        }

        public AttributeUserStateModel(TypeInfo typeInfo, IAttribute attribute, IObjectsRepository repository)
        {
            TypeInfo = typeInfo;
            Attribute = attribute;
            Values = new ObservableCollection<IUserState>
            {
                FakeUserState.Instance
            };

            // Deleted states are left out, so a saved name that refers to one is not found by
            // SetJsonValue.
            Values.AddRange(repository.GetUserStates().Where(usw => !usw.IsDeleted));
        }

        public bool BeFiltered(IDataObject dataObject)
        {
            // Both null and the placeholder's empty Id mean no filter.
            if (_value == null || _value.Id.Equals(Guid.Empty))
                return true;

            if (!dataObject.Attributes.TryGetValue(Attribute.Name, out var value))
                return false;

            if (value is Guid dValue)
                return _value.Id.Equals(dValue);

            return false;
        }

        public bool GetJsonValue(out string value)
        {
            value = _value?.Name;
            // For the placeholder, the value holds its name but the method returns false, so
            // callers can treat it as unset.
            return _value != null && !Guid.Empty.Equals(_value.Id);
        }

        public void SetJsonValue(string value)
        {
            if (value == null)
            {
                Value = null;
                return;
            }
            
            // Names are compared exactly, and case matters. When no state has the name, Value
            // keeps its current selection.
            var findValue = Values.FirstOrDefault(us => us.Name.Equals(value));

            if (findValue != null)
                Value = findValue;
        }

        /// <summary>
        /// Singleton placeholder state. It has an empty Id and IsDeleted set to true.
        /// </summary>
        private class FakeUserState : IUserState
        {
            public static FakeUserState Instance { get; } = new FakeUserState();
            private FakeUserState()
            {
                Id = Guid.Empty;
                Name = "~NotSelectState";
                Title = string.Empty;
                Icon = null;
                Color = default(UserStateColorNames);
                IsDeleted = true;
            }

            public Guid Id { get; }
            public string Name { get; }
            public string Title { get; }
            public byte[] Icon { get; }
            public UserStateColorNames Color { get; }
            public bool IsDeleted { get; }
        }
    }
}
