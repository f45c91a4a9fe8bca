// Заглушка (stand-in) Ascon.Pilot.SDK: службы клиента (лицензии, события, настройки, диалоги, вкладки, разбор конфигураций).
using System;
using System.Collections.Generic;
using System.Windows;

namespace Ascon.Pilot.SDK
{
    public interface ILicenseInfo
    {
    }

    public interface ILicenseManager
    {
        IObservable<bool> Consume(int productId);
        void Release(int productId);
        IObservable<ILicenseInfo> LoadLicenseInfo(int productId);
    }

    public interface IEventAggregator
    {
        void Subscribe(object subscriber);
        void Unsubscribe(object subscriber);
    }

    public interface IHandle<in T>
    {
        void Handle(T message);
    }

    public class UnloadedEventArgs : EventArgs
    {
    }

    public class OnlineEventArgs : EventArgs
    {
    }

    public interface IPersonalSettings
    {
        IObservable<KeyValuePair<string, string>> SubscribeSetting(string key);
    }

    public interface ISettingValueProvider
    {
        string GetValue();
        void SetValue(string value);
    }

    public interface ISettingsFeature
    {
        string Key { get; }
        string Title { get; }
        FrameworkElement Editor { get; }
        void SetValueProvider(ISettingValueProvider settingValueProvider);
    }

    public enum PilotBalloonIcon { Info }

    public interface IPilotDialogOptions
    {
        IPilotDialogOptions WithAllowMultiSelect(bool allow);
        IPilotDialogOptions WithAllowChecking(bool allow);
    }

    public interface IPilotDialogService
    {
        IPilotDialogOptions NewOptions();
        IEnumerable<IDataObject> ShowReferenceBookDialog(string configuration, string serializationId, IPilotDialogOptions options);
        IEnumerable<IOrganisationUnit> ShowPositionSelectorDialog(IPilotDialogOptions options);
        IEnumerable<IOrganisationUnit> ShowOrganisationUnitSelectorDialog(IPilotDialogOptions options);
        void ShowBalloon(string title, string text, PilotBalloonIcon icon);
    }

    public interface ITabServiceProvider
    {
        void ShowElement(Guid id);
        void OpenTabPage(string title, FrameworkElement view, bool isInOtherPane = false);
    }

    public interface INumeratorInfo
    {
        string Configuration { get; }
    }

    public interface IUserStateConfiguration
    {
        Guid StateMachineId { get; }
    }

    public interface IElementBookDescription
    {
        bool CreateLink { get; }
    }

    public interface IElementBookConfiguration
    {
        IElementBookDescription Description { get; }
    }

    public interface IAttributeFormatParser
    {
        bool TryParseNumeratorDeclaration(string configuration, out IEnumerable<INumeratorInfo> numerators);
        bool TryParseUserStateConfiguration(string configuration, out IUserStateConfiguration userStateConfiguration);
        bool TryParseElementBookConfiguration(string configuration, out IElementBookConfiguration elementBookConfiguration);
    }

    public interface ITransitionManager
    {
        IEnumerable<ITransition> GetAvailableTransitions(IAttribute attribute, IDictionary<string, object> attributes, IPerson person);
    }

    public interface ITaskTemplateItem
    {
        int TypeId { get; }
        IDictionary<string, object> Attributes { get; }
        IEnumerable<ITaskTemplateItem> Children { get; }
        IEnumerable<Guid> Attachments { get; }
    }

    /// <summary>
    /// Разбор значения шаблона маршрута (атрибут Task_template_value_...) в элементы шаблона
    /// </summary>
    public interface ITaskTemplateParser
    {
        ITaskTemplateItem Parse(string value);
    }

    /// <summary>
    /// Изменение объекта: прежняя версия (null у нового объекта) и новая
    /// </summary>
    public class DataObjectChange
    {
        public DataObjectChange(IDataObject old, IDataObject @new)
        {
            Old = old;
            New = @new;
        }

        public IDataObject Old { get; }
        public IDataObject New { get; }
    }

    /// <summary>
    /// Обработчик изменений объектов: клиент вызывает его после сохранения изменений
    /// </summary>
    public interface IObjectChangeHandler
    {
        void OnChanged(IEnumerable<DataObjectChange> changes);
    }
}
