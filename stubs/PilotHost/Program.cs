// Заглушка (stand-in) клиента Pilot-ICE: загружает сборки модулей, собирает их экспорты через MEF со службами в памяти,
// выделяет объекты примера и вызывает Build у каждого меню и панели инструментов.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Menu;
using Ascon.Pilot.SDK.Toolbar;

namespace PilotHost
{
    public static class Program
    {
        private static readonly string[] _parts =
        {
            "Valvofen.Client.Base", "Valvofen.Client.Conf.DORTEZA", "Valvofen.Client.CRS", "Valvofen.Client.ImportReferenceBooks",
            "Valvofen.Client.MassUploadDownloadDocuments", "Valvofen.Client.TRM", "Valvofen.Client.Workflow"
        };

        public static int Main(string[] args)
        {
            var root = args.FirstOrDefault() ?? FindRoot(AppDomain.CurrentDomain.BaseDirectory);
            var host = new Host();
            var sample = CreateSample(host);

            var types = new List<Type>();
            foreach (var part in _parts)
            {
                var path = Directory.GetFiles(root, part + ".dll", SearchOption.AllDirectories)
                    .Where(p => p.Replace('\\', '/').Contains("/bin/") && !p.Contains("PilotHost") && !p.Contains("tests"))
                    .OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault();
                if (path == null)
                {
                    Console.WriteLine($"{part}: not built");
                    continue;
                }

                var failures = new List<string>();
                var exported = Host.ExportedTypes(Assembly.LoadFrom(path), failures);
                types.AddRange(exported);
                Console.WriteLine($"{part}: loaded, exports: {string.Join(", ", exported.Select(t => t.Name).DefaultIfEmpty("none"))}");
                foreach (var failure in failures)
                    Console.WriteLine($"  not loaded here (WPF): {failure}");
            }

            var container = host.Compose(types);
            try
            {
                PrintSettingsFeatures(container);
            }
            catch (TypeLoadException ex)
            {
                Console.WriteLine($"ISettingsFeature: not loaded here (WPF): {ex.GetBaseException().Message}");
            }

            foreach (var handler in Exports<IObjectChangeHandler>(container))
            {
                host.Subscribe(handler);
                Console.WriteLine($"change handler {handler.GetType().FullName}: called after each Apply()");
            }

            var menus = Exports<IMenu<ObjectsViewContext>>(container);
            var toolbars = Exports<IToolbar<ObjectsViewContext>>(container);
            foreach (var selection in sample)
            {
                var context = new ObjectsViewContext(selection.Value);
                foreach (var menu in menus)
                {
                    var builder = new ItemsBuilder();
                    menu.Build(builder, context);
                    Thread.Sleep(200);
                    Console.WriteLine($"menu {menu.GetType().FullName} on {selection.Key}: {string.Join(", ", builder.ItemNames.DefaultIfEmpty("(no items)"))}");
                }
                foreach (var toolbar in toolbars)
                {
                    var builder = new ItemsBuilder();
                    toolbar.Build(builder, context);
                    Thread.Sleep(200);
                    Console.WriteLine($"toolbar {toolbar.GetType().FullName} on {selection.Key}: {string.Join(", ", builder.ItemNames.DefaultIfEmpty("(no items)"))}");
                }
            }

            return 0;
        }

        private static void PrintSettingsFeatures(System.ComponentModel.Composition.Hosting.CompositionContainer container)
        {
            foreach (var feature in Exports<ISettingsFeature>(container))
                Console.WriteLine($"settings feature: {feature.Key} \"{feature.Title}\"");
        }

        private static IReadOnlyList<T> Exports<T>(System.ComponentModel.Composition.Hosting.CompositionContainer container)
        {
            try
            {
                return container.GetExportedValues<T>().ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{typeof(T).Name}: not composed here: {ex.GetBaseException().Message}");
                return new T[0];
            }
        }

        private static string FindRoot(string directory)
        {
            for (var dir = new DirectoryInfo(directory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "Valvofen.Client.sln")))
                    return dir.FullName;
            return directory;
        }

        /// <summary>Небольшое дерево примера: проект, папка, документ с файлом</summary>
        private static IReadOnlyDictionary<string, IDataObject[]> CreateSample(Host host)
        {
            var repository = host.Repository;
            var project = repository.AddType("project", new AttributeInfo("name", AttributeType.String));
            var folder = repository.AddType("folder", new AttributeInfo("name", AttributeType.String));
            var document = repository.AddType("document", new AttributeInfo("name", AttributeType.String), new AttributeInfo("code", AttributeType.String));
            var projectObj = host.Modifier.Create(repository.Root, project).SetAttribute("name", "Проект").DataObject;
            var folderObj = host.Modifier.Create(projectObj.Id, folder).SetAttribute("name", "Папка").DataObject;
            var documentObj = host.Modifier.Create(folderObj.Id, document).SetAttribute("name", "Документ").SetAttribute("code", "DOC-001")
                .AddFile("DOC-001.txt", new MemoryStream(new byte[] { 1, 2, 3 }), DateTime.UtcNow, DateTime.UtcNow, DateTime.UtcNow).DataObject;
            host.Modifier.Apply();

            return new Dictionary<string, IDataObject[]>
            {
                { "project", new IDataObject[] { repository.Find(projectObj.Id) } },
                { "folder", new IDataObject[] { repository.Find(folderObj.Id) } },
                { "document", new IDataObject[] { repository.Find(documentObj.Id) } },
            };
        }
    }
}
