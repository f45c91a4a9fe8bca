// Заглушка (stand-in) Ascon.Pilot.SDK: контекстное меню и панель инструментов.
using System.Collections.Generic;

namespace Ascon.Pilot.SDK.Menu
{
    public interface IMenu<in T>
    {
        void Build(IMenuBuilder builder, T context);
        void OnMenuItemClick(string name, T context);
    }

    public interface IMenuBuilder
    {
        IEnumerable<string> ItemNames { get; }
        int Count { get; }
        void AddSeparator(int index);
        IMenuItemBuilder AddItem(string name, int index);
    }

    public interface IMenuItemBuilder
    {
        IMenuItemBuilder WithHeader(string header);
        IMenuItemBuilder WithIcon(byte[] svg);
    }
}

namespace Ascon.Pilot.SDK.Toolbar
{
    public interface IToolbar<in T>
    {
        void Build(IToolbarBuilder builder, T context);
        void OnToolbarItemClick(string name, T context);
    }

    public interface IToolbarBuilder
    {
        IEnumerable<string> ItemNames { get; }
        int Count { get; }
        void AddSeparator(int index);
        IToolbarButtonItemBuilder AddButtonItem(string name, int index);
    }

    public interface IToolbarButtonItemBuilder
    {
        IToolbarButtonItemBuilder WithHeader(string header);
        IToolbarButtonItemBuilder WithIcon(byte[] svg);
    }
}
