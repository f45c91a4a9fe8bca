// Заглушка (stand-in) клиента Pilot-ICE: набор служб в памяти и сборка модулей через MEF, как это делает клиент.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Menu;
using Ascon.Pilot.SDK.Toolbar;

namespace PilotHost
{
    /// <summary>
    /// Клиент Pilot-ICE в памяти: все службы, которые модули получают через [ImportingConstructor]
    /// </summary>
    public class Host
    {
        public Host(PersonalSettings personalSettings = null)
        {
            Repository = new InMemoryRepository();
            Modifier = new InMemoryModifier(Repository);
            Search = new InMemorySearchService(Repository);
            FileProvider = new FileProvider(Repository);
            PersonalSettings = personalSettings ?? new PersonalSettings();
            TransitionManager = new TransitionManager(Repository);
        }

        public InMemoryRepository Repository { get; }
        public InMemoryModifier Modifier { get; }
        public InMemorySearchService Search { get; }
        public FileProvider FileProvider { get; }
        public PersonalSettings PersonalSettings { get; }
        public TransitionManager TransitionManager { get; }
        public RefusingLicenseManager LicenseManager { get; } = new RefusingLicenseManager();
        public EventAggregator EventAggregator { get; } = new EventAggregator();
        public DialogService DialogService { get; } = new DialogService();
        public StorageCommandController StorageCommandController { get; } = new StorageCommandController();
        public AttributeFormatParser AttributeFormatParser { get; } = new AttributeFormatParser();
        public TaskTemplateParser TaskTemplateParser { get; } = new TaskTemplateParser();

        /// <summary>Вызывать обработчик изменений объектов после каждого Apply(), как клиент</summary>
        public void Subscribe(IObjectChangeHandler handler) =>
            Modifier.Applied += changes => handler.OnChanged(changes.Select(c => new DataObjectChange(c.Value, c.Key)).ToList());

        /// <summary>Контейнер MEF с экспортами типов и службами хоста</summary>
        public CompositionContainer Compose(IEnumerable<Type> types)
        {
            var container = new CompositionContainer(new TypeCatalog(types));
            container.ComposeExportedValue<IObjectsRepository>(Repository);
            container.ComposeExportedValue<IObjectModifier>(Modifier);
            container.ComposeExportedValue<ISearchService>(Search);
            container.ComposeExportedValue<IFileProvider>(FileProvider);
            container.ComposeExportedValue<IPersonalSettings>(PersonalSettings);
            container.ComposeExportedValue<ITransitionManager>(TransitionManager);
            container.ComposeExportedValue<ILicenseManager>(LicenseManager);
            container.ComposeExportedValue<IEventAggregator>(EventAggregator);
            container.ComposeExportedValue<IPilotDialogService>(DialogService);
            container.ComposeExportedValue<IPilotStorageCommandController>(StorageCommandController);
            container.ComposeExportedValue<IAttributeFormatParser>(AttributeFormatParser);
            container.ComposeExportedValue<ITaskTemplateParser>(TaskTemplateParser);
            try
            {
                WpfServices.Compose(container);
            }
            catch (Exception ex) when (ex is TypeLoadException || ex is TypeInitializationException)
            {
                Console.WriteLine($"ITabServiceProvider: not loaded here (WPF): {ex.GetBaseException().Message}");
                // без WPF модули, которые принимают ITabServiceProvider, получают null (вкладки здесь не открываются)
                container.ComposeExportedValue<ITabServiceProvider>(null);
            }
            return container;
        }

        /// <summary>Типы сборки с атрибутом [Export], которые удалось загрузить; остальные попадают в failures</summary>
        public static IReadOnlyList<Type> ExportedTypes(Assembly assembly, ICollection<string> failures)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
                foreach (var loaderException in ex.LoaderExceptions.Where(e => e != null).Select(e => e.Message).Distinct())
                    failures.Add(loaderException);
            }

            return types.Where(t =>
            {
                try
                {
                    if (t.GetCustomAttributes(typeof(ExportAttribute), false).Length == 0)
                        return false;
                    System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                    return true;
                }
                catch (Exception ex)
                {
                    failures.Add(t.FullName + ": " + ex.GetBaseException().Message);
                    return false;
                }
            }).ToList();
        }
    }

    /// <summary>
    /// Службы, в подписи которых есть типы WPF: Mono без WPF не может их загрузить, поэтому они отделены
    /// </summary>
    public static class WpfServices
    {
        public static TabServiceProvider TabServiceProvider { get; } = new PilotHost.TabServiceProvider();

        public static void Compose(CompositionContainer container)
        {
            container.ComposeExportedValue<ITabServiceProvider>(TabServiceProvider);
        }
    }

    /// <summary>
    /// Построитель меню и панели инструментов, запоминающий добавленные элементы
    /// </summary>
    public class ItemsBuilder : IMenuBuilder, IToolbarBuilder, IMenuItemBuilder, IToolbarButtonItemBuilder
    {
        private readonly List<string> _items = new List<string>();

        public ItemsBuilder(IEnumerable<string> hostItems = null)
        {
            _items.AddRange(hostItems ?? new string[0]);
        }

        public IEnumerable<string> ItemNames => _items;
        public int Count => _items.Count;

        public void AddSeparator(int index) => _items.Insert(index, "Separator");

        public IMenuItemBuilder AddItem(string name, int index)
        {
            _items.Insert(index, name);
            return this;
        }

        public IToolbarButtonItemBuilder AddButtonItem(string name, int index)
        {
            _items.Insert(index, name);
            return this;
        }

        /// <summary>
        /// In this stub, these four methods ignore the header and icon and only keep item names and
        /// their order; the Pilot client instead uses them as the text and picture shown on the
        /// menu item or toolbar button.
        /// </summary>
        public IMenuItemBuilder WithHeader(string header) => this;
        public IMenuItemBuilder WithIcon(byte[] svg) => this;
        IToolbarButtonItemBuilder IToolbarButtonItemBuilder.WithHeader(string header) => this;
        IToolbarButtonItemBuilder IToolbarButtonItemBuilder.WithIcon(byte[] svg) => this;
    }
}
