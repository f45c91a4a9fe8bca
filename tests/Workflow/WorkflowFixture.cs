using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using PilotHost;
using Valvofen.Client.Base.ModuleConf;
using Valvofen.Client.Workflow.Services;

namespace Valvofen.Client.Tests.Workflow
{
    /// <summary>
    /// Проект с папкой триггеров, тип документа с атрибутами для условий, два шаблона маршрута,
    /// типы процесса, этапа и задачи; служба построена так же, как в Main (вкладки Pilot под Mono не загружаются - null)
    /// </summary>
    public class WorkflowFixture
    {
        public const string TEMPLATE_TYPE = "Task_template_05339782-CCBA-4786-80C3-0F6C7E0EF3C5";
        public const string TEMPLATE_NAME = "Task_template_name_CE25F101-E758-4A68-9F16-E73B72F39FBC";
        public const string TEMPLATE_VALUE = "Task_template_value_3C190DF3-3644-47F4-AF64-45C140207054";

        public TestHost Host { get; } = new TestHost();
        public DistributionMatrixService Service { get; }
        public TypeInfo Document, Trigger, WorkflowType, StageType, TaskType;
        public DataObject Folder, Template1, Template2, Contract;
        public UserState TaskState { get; } = new UserState { Title = "Назначено" };

        public WorkflowFixture()
        {
            ModuleConfChecker.Init(TestHost.SharedSettings);
            TestHost.SharedSettings.SetValue(ModuleConfChecker.MODULE_SETTINGS_KEY, ""); // настройки по умолчанию: тип проекта "project"
            var repository = Host.Repository;
            var project = repository.AddType("project", new AttributeInfo("name", AttributeType.String));
            var folder = repository.AddType("valvofen_workflow_triggers_folder", new AttributeInfo("name", AttributeType.String));
            var contract = repository.AddType("contract", new AttributeInfo("name", AttributeType.String));
            Document = repository.AddType("document",
                new AttributeInfo("title", AttributeType.String, "Заголовок"),
                new AttributeInfo("date_of_signing", AttributeType.DateTime, "Дата подписания"),
                new AttributeInfo("ref_contract", AttributeType.ElementBook, "Договор", "<Configuration><ElementBook Source=\"" + Guid.Empty + "\" ElementsTypes=\"contract\" /></Configuration>"),
                new AttributeInfo("stage", AttributeType.String, "Стадия", "<Attr DefaultItemIndex=\"2\"><Item>П</Item><Item>Р</Item></Attr>"),
                new AttributeInfo("code", AttributeType.String, "Код", isService: true));
            Trigger = repository.AddType("valvofen_workflow_trigger",
                new AttributeInfo("name", AttributeType.String, "Имя"), new AttributeInfo("events", AttributeType.Integer, "События"),
                new AttributeInfo("type", AttributeType.String, "Тип"), new AttributeInfo("template", AttributeType.String, "Шаблон"),
                new AttributeInfo("configuration", AttributeType.String, "Конфигурация"));
            var template = repository.AddType(TEMPLATE_TYPE, new AttributeInfo(TEMPLATE_NAME, AttributeType.String), new AttributeInfo(TEMPLATE_VALUE, AttributeType.String));
            WorkflowType = repository.AddType("workflow", new AttributeInfo("title", AttributeType.String));
            StageType = repository.AddType("stage", new AttributeInfo("order", AttributeType.Integer));
            TaskType = repository.AddType("task", new AttributeInfo("title", AttributeType.String), new AttributeInfo("executor", AttributeType.OrgUnit));
            project.ChildTypes.AddRange(new[] { folder.Id, Document.Id });
            repository.UserStates.Add(TaskState);
            repository.People.Add(new Person { Id = 2, DisplayName = "Петров П.П.", MainPosition = new PositionInfo { Position = 2 } });
            repository.OrganisationUnits.Add(new OrganisationUnit { Id = 2, Title = "Технолог", PersonId = 2 });

            var projectObj = Host.Add(repository.Root.Id, project, new { name = "Проект" });
            Folder = Host.Add(projectObj.Id, folder, new { name = "Триггеры" });
            Template1 = AddTemplate(template, "Б: согласование");
            Template2 = AddTemplate(template, "А: проверка");
            Contract = Host.Add(Guid.Empty, contract, new { name = "Договор 7" });
            Service = new DistributionMatrixService(repository, Host.Modifier, Host.DialogService, Host.Search, null);
        }

        private DataObject AddTemplate(IType type, string name)
        {
            var id = Host.Modifier.Create(Guid.Empty, type).SetAttribute(TEMPLATE_NAME, name).DataObject.Id;
            Host.Modifier.Apply();
            return Find(id);
        }

        public DataObject Find(Guid id) => Host.Repository.Find(id);

        /// <summary>Дождаться асинхронной работы моделей (async void)</summary>
        public static void Wait(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > 10000)
                    throw new TimeoutException();
                Thread.Sleep(10);
            }
        }
    }

    /// <summary>
    /// Один поток для продолжений async, как у окна WPF (Dispatcher): модели строк обновляют общие коллекции без блокировок
    /// </summary>
    public sealed class UiThread : SynchronizationContext
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        public UiThread()
        {
            new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var action in _queue.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true }.Start();
        }

        public override void Post(SendOrPostCallback d, object state) => _queue.Add(() => d(state));

        /// <summary>Запустить асинхронную работу в этом потоке</summary>
        public Task<T> Run<T>(Func<Task<T>> start)
        {
            var result = new TaskCompletionSource<T>();
            Post(async _ =>
            {
                try { result.SetResult(await start()); }
                catch (Exception e) { result.SetException(e); }
            }, null);
            return result.Task;
        }
    }
}
