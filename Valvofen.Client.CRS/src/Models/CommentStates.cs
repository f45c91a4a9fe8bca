using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.Managers;
using Valvofen.Client.Base.Utils;
using Prism.Mvvm;

namespace Valvofen.Client.CRS.Models
{
    // Идентифицирует объект Ascon.Pilot.SDK.IUserState для отображения в списке выбора.
    public class SelectableUserState : BindableBase
    {
        private bool _isChecked;

        // Объект Ascon.Pilot.SDK.IUserState, соответствующий данному объекту.
        public IUserState UserState { get; }

        // Имя объекта Ascon.Pilot.SDK.IUserState.
        public string Title => UserState.Title;

        // При значении true соответствующий элемент выбран.
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                // This is raised on every assignment, even when the value does not change, so
                // ItemPropertyChanged also fires for repeated identical values.
                RaisePropertyChanged(nameof(IsChecked));
            }
        }

        // Конструктор класса.
        // <param name="userState">Объект Ascon.Pilot.SDK.IUserState, информация о котором будет передана в коллекцию.</param>
        public SelectableUserState(IUserState userState)
        {
            UserState = userState;
        }
    }
    
    // Коллекция элементов (объекты класса SelectableUserState), идентифицирующих объекты Ascon.Pilot.SDK.IUserState.
    public class UserStateObservableCollection : ObservableCollection<SelectableUserState>
    {
        // Обработчик события "Статус объекта Ascon.Pilot.SDK.IUserState изменен" (при выборе/снятии выделения элемента).
        public delegate void ItemPropertyChangedEventHandler();

        // Данное событие происходит при выборе/снятии выделения элемента.
        public event ItemPropertyChangedEventHandler ItemPropertyChanged;

        // Данный метод-обертка обрабатывает событие изменения статуса объекта Ascon.Pilot.SDK.IUserState внутри 
        // объектов SelectableUserState.
        protected virtual void OnItemPropertyChanged()
            => ItemPropertyChanged?.Invoke();

        // Конструктор класса, заполняющий коллекцию объектами SelectableUserState.
        // <param name="objectsRepository">Служба репозитория (объекта-интерфейса IObjectsRepository).</param>
        // <param name="attributeFormatParser">Служба, выполняющая разбор проверки и форматирования атрибутов.</param>
        public UserStateObservableCollection(IObjectsRepository objectsRepository, 
            IAttributeFormatParser attributeFormatParser)
        {
            // First throws if the "doc_issue" type has no attribute named "state".
            var stateAttrDefinition = objectsRepository.GetType("doc_issue")
                .Attributes.First(f => "state".Equals(f.Name));

            attributeFormatParser.TryParseUserStateConfiguration(stateAttrDefinition.Configuration2(),
                out var configuration);
           
            // First throws if no user state machine matches the configured id.
            var stateMachine = objectsRepository.GetUserStateMachines().First(usm => usm.Id.Equals(configuration.StateMachineId));
            var userStateManager = new UserStateManager(objectsRepository);
            
            // One item is created per key of StateTransitions, in that dictionary's enumeration
            // order. GetFirstUserState returns whichever state comes first in this order.
            foreach (var state in stateMachine.StateTransitions.Keys)
            {
                var newItem = new SelectableUserState(userStateManager.GetById(state));
                Add(newItem);
                // The handler is attached after Add, so adding an item raises no
                // ItemPropertyChanged. Any property change on an item is forwarded without
                // arguments, so subscribers must re-read the state themselves, for example through
                // GetIdsOfCheckedStates.
                newItem.PropertyChanged += (sender, args) => OnItemPropertyChanged();
            }
        }

        // Возвращает Guid объектов Ascon.Pilot.SDK.IUserState, соответствующих элементам SelectableUserState, которые выделены.
        public IEnumerable<Guid> GetIdsOfCheckedStates()
            => this.Where(w => w.IsChecked).Select(s => s.UserState.Id);
        
        // Возвращает объект Ascon.Pilot.SDK.IUserState первого элемента SelectableUserState, если коллекция элементов 
        // (объектов класса SelectableUserState) непуста.
        // Если коллекция пустая, возвращает null.
        public IUserState GetFirstUserState()
        {
            if (this.Count <= 0)
            {
                return null;
            }

            return this[0].UserState;
        }
    }
}
