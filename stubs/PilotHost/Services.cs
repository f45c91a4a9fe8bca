// Заглушка (stand-in) служб клиента Pilot-ICE: лицензии (всегда отказ), события, личные настройки, диалоги,
// вкладки, Pilot-Storage, файлы, разбор конфигураций атрибутов и переходы состояний.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using IDataObject = Ascon.Pilot.SDK.IDataObject;
using Ascon.Pilot.SDK;

namespace PilotHost
{
    /// <summary>
    /// Менеджер лицензий: лицензии нет, Consume всегда отвечает false
    /// </summary>
    public class RefusingLicenseManager : ILicenseManager
    {
        public IObservable<bool> Consume(int productId) => new DeferredObservable<bool>(() => new[] { false });

        public void Release(int productId)
        {
        }

        public IObservable<ILicenseInfo> LoadLicenseInfo(int productId) => new DeferredObservable<ILicenseInfo>(() => new ILicenseInfo[0]);
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly List<object> _subscribers = new List<object>();

        public void Subscribe(object subscriber)
        {
            lock (_subscribers)
                _subscribers.Add(subscriber);
        }

        public void Unsubscribe(object subscriber)
        {
            lock (_subscribers)
                _subscribers.Remove(subscriber);
        }

        /// <summary>Отправить событие подписчикам</summary>
        public void Publish<T>(T message)
        {
            List<object> subscribers;
            lock (_subscribers)
                subscribers = _subscribers.ToList();
            foreach (var handler in subscribers.OfType<IHandle<T>>())
                handler.Handle(message);
        }
    }

    /// <summary>
    /// Личные настройки: подписка сразу отдаёт текущее значение, затем каждое новое
    /// </summary>
    public class PersonalSettings : IPersonalSettings
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private readonly List<KeyValuePair<string, IObserver<KeyValuePair<string, string>>>> _observers = new List<KeyValuePair<string, IObserver<KeyValuePair<string, string>>>>();

        public IObservable<KeyValuePair<string, string>> SubscribeSetting(string key) => new SettingObservable(this, key);

        public string GetValue(string key) => _values.TryGetValue(key, out var value) ? value : null;

        public void SetValue(string key, string value)
        {
            _values[key] = value;
            foreach (var observer in _observers.Where(o => o.Key == key).ToList())
                observer.Value.OnNext(new KeyValuePair<string, string>(key, value));
        }

        /// <summary>Поставщик значения одной настройки (его получает ISettingsFeature)</summary>
        public ISettingValueProvider ProviderFor(string key) => new ValueProvider(this, key);

        private class SettingObservable : IObservable<KeyValuePair<string, string>>
        {
            private readonly PersonalSettings _settings;
            private readonly string _key;

            public SettingObservable(PersonalSettings settings, string key)
            {
                _settings = settings;
                _key = key;
            }

            public IDisposable Subscribe(IObserver<KeyValuePair<string, string>> observer)
            {
                var entry = new KeyValuePair<string, IObserver<KeyValuePair<string, string>>>(_key, observer);
                _settings._observers.Add(entry);
                observer.OnNext(new KeyValuePair<string, string>(_key, _settings.GetValue(_key)));
                return new Unsubscriber(() => _settings._observers.Remove(entry));
            }
        }

        private class ValueProvider : ISettingValueProvider
        {
            private readonly PersonalSettings _settings;
            private readonly string _key;

            public ValueProvider(PersonalSettings settings, string key)
            {
                _settings = settings;
                _key = key;
            }

            public string GetValue() => _settings.GetValue(_key);

            public void SetValue(string value) => _settings.SetValue(_key, value);
        }
    }

    internal class Unsubscriber : IDisposable
    {
        private readonly Action _dispose;

        public Unsubscriber(Action dispose)
        {
            _dispose = dispose;
        }

        public void Dispose() => _dispose();
    }

    /// <summary>
    /// Параметры диалога: выбор здесь задаёт тест, поэтому параметры не влияют на ответ
    /// </summary>
    public class DialogOptions : IPilotDialogOptions
    {
        public IPilotDialogOptions WithAllowMultiSelect(bool allow) => this;

        public IPilotDialogOptions WithAllowChecking(bool allow) => this;
    }

    /// <summary>
    /// Диалоги: вместо человека отвечают выбором, заданным заранее
    /// </summary>
    public class DialogService : IPilotDialogService
    {
        public List<IDataObject> ReferenceBookSelection { get; } = new List<IDataObject>();
        public List<IOrganisationUnit> OrganisationUnitSelection { get; } = new List<IOrganisationUnit>();

        public IPilotDialogOptions NewOptions() => new DialogOptions();

        public IEnumerable<IDataObject> ShowReferenceBookDialog(string configuration, string serializationId, IPilotDialogOptions options)
            => ReferenceBookSelection.ToList();

        public IEnumerable<IOrganisationUnit> ShowPositionSelectorDialog(IPilotDialogOptions options) => OrganisationUnitSelection.ToList();

        public IEnumerable<IOrganisationUnit> ShowOrganisationUnitSelectorDialog(IPilotDialogOptions options) => OrganisationUnitSelection.ToList();

        public void ShowBalloon(string title, string text, PilotBalloonIcon icon) => Console.WriteLine($"[balloon] {title}: {text}");
    }

    /// <summary>
    /// Вкладки клиента: печатает, что было бы открыто
    /// </summary>
    public class TabServiceProvider : ITabServiceProvider
    {
        public void ShowElement(Guid id) => Console.WriteLine($"[show] {id}");

        public void OpenTabPage(string title, FrameworkElement view, bool isInOtherPane = false) => Console.WriteLine($"[tab] {title}");
    }

    /// <summary>
    /// Команды Pilot-Storage: печатаются, публикация не выполняется (нет драйвера Pilot-Storage)
    /// </summary>
    public class StorageCommandController : IPilotStorageCommandController
    {
        public void Execute(PilotStorageCommand command, string[] paths) => Console.WriteLine($"[storage] {command} {string.Join(", ", paths)}");
    }

    public class FileProvider : IFileProvider
    {
        private readonly InMemoryRepository _repository;

        public FileProvider(InMemoryRepository repository)
        {
            _repository = repository;
        }

        public Stream OpenRead(IFile file) => new MemoryStream(_repository.FileBodies[file.Id], false);
    }

    /// <summary>
    /// Разбор конфигураций атрибутов. Формат заглушки: у ElementBook - XML &lt;Configuration&gt;&lt;ElementBook ... CreateLink="true"/&gt;;
    /// у UserState - идентификатор машины состояний; у Numerator - строка формата номера
    /// </summary>
    public class AttributeFormatParser : IAttributeFormatParser
    {
        public bool TryParseNumeratorDeclaration(string configuration, out IEnumerable<INumeratorInfo> numerators)
        {
            numerators = string.IsNullOrEmpty(configuration) ? null : new[] { new NumeratorInfo { Configuration = configuration } };
            return numerators != null;
        }

        public bool TryParseUserStateConfiguration(string configuration, out IUserStateConfiguration userStateConfiguration)
        {
            userStateConfiguration = Guid.TryParse(configuration, out var id) ? new UserStateConfiguration { StateMachineId = id } : null;
            return userStateConfiguration != null;
        }

        public bool TryParseElementBookConfiguration(string configuration, out IElementBookConfiguration elementBookConfiguration)
        {
            elementBookConfiguration = null;
            if (string.IsNullOrEmpty(configuration))
                return false;

            var createLink = XElement.Parse(configuration).Element("ElementBook")?.Attribute("CreateLink");
            elementBookConfiguration = new ElementBookConfiguration
            {
                Description = createLink == null ? null : new ElementBookDescription { CreateLink = bool.Parse(createLink.Value) }
            };
            return true;
        }

        private class NumeratorInfo : INumeratorInfo
        {
            public string Configuration { get; set; }
        }

        private class UserStateConfiguration : IUserStateConfiguration
        {
            public Guid StateMachineId { get; set; }
        }

        private class ElementBookConfiguration : IElementBookConfiguration
        {
            public IElementBookDescription Description { get; set; }
        }

        private class ElementBookDescription : IElementBookDescription
        {
            public bool CreateLink { get; set; }
        }
    }

    /// <summary>
    /// Переходы состояний по машине состояний атрибута
    /// </summary>
    public class TransitionManager : ITransitionManager
    {
        private readonly InMemoryRepository _repository;
        private readonly AttributeFormatParser _parser = new AttributeFormatParser();

        public TransitionManager(InMemoryRepository repository)
        {
            _repository = repository;
        }

        public IEnumerable<ITransition> GetAvailableTransitions(IAttribute attribute, IDictionary<string, object> attributes, IPerson person)
        {
            if (!_parser.TryParseUserStateConfiguration(attribute.Configuration2(), out var configuration))
                return new ITransition[0];

            var machine = _repository.UserStateMachines.First(m => m.Id == configuration.StateMachineId);
            var current = attributes.TryGetValue(attribute.Name, out var state) ? (Guid)state : machine.StateTransitions.First().Key;
            return machine.StateTransitions.TryGetValue(current, out var transitions) ? transitions : new ITransition[0];
        }
    }
}
