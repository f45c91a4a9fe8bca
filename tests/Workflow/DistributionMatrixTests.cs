using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using PilotHost;
using Valvofen.Client.Workflow;
using Valvofen.Client.Workflow.Models.DistributionMatrix;
using Valvofen.Client.Workflow.Models.InitiatedWorkflow;
using Valvofen.Client.Workflow.ViewModels.DistributionMatrix;
using Valvofen.Client.Workflow.ViewModels.InitiatedWorkflow;
using Xunit;
using static Valvofen.Client.Tests.Workflow.WorkflowFixture;

namespace Valvofen.Client.Tests.Workflow
{
    public class DistributionMatrixTests
    {
        /// <summary>Шаблон маршрута: процесс - этап - задача (так его отдаёт разбор шаблона)</summary>
        public class Item : ITaskTemplateItem
        {
            public int TypeId { get; set; }
            public IDictionary<string, object> Attributes { get; set; } = new Dictionary<string, object>();
            public IEnumerable<ITaskTemplateItem> Children { get; set; } = new ITaskTemplateItem[0];
            public IEnumerable<Guid> Attachments { get; set; } = new Guid[0];
        }

        [Fact]
        public async Task Matrix_ListsTriggersOfFolder_AndSavesChangedTemplate()
        {
            var f = new WorkflowFixture();
            var date = new DateTime(2026, 3, 1);
            f.Host.Add(f.Folder.Id, f.Trigger, new { name = "Т1", events = 1L, type = "document", template = f.Template1.Id,
                configuration = "{\"title\":\"X\",\"date_of_signing\":\"" + date.Ticks + "\",\"ref_contract\":\"" + f.Contract.Id + "\"}" });
            f.Host.Add(f.Folder.Id, f.Trigger, new { name = "Т2", events = 3L, type = "document", template = f.Template2.Id, configuration = "{}" });
            f.Host.Add(f.Folder.Id, f.Document, new { title = "не триггер" });

            // как DistributionMatrixViewModel.InitAsync
            WorkflowSettingsRowModel.ResetLoadTemplatesLock();
            var filters = new DmFiltersCache();
            var rows = (await new UiThread().Run(() => f.Service.GetListOfWorkflowSettings(filters, f.Find(f.Folder.Id)))).OrderBy(r => r.WorkflowSettingsName).ToList();
            Wait(() => rows.All(r => r.WorkflowSettingsTemplate != null) && rows[0].WorkflowSettingsAttrConf.Count == 3 && WorkflowSettingsRowModel.WorkflowSettingsTemplates != null);

            Assert.Equal(new[] { "Т1", "Т2" }, rows.Select(r => r.WorkflowSettingsName));
            Assert.All(rows, r => Assert.Same(f.Document, r.WorkflowSettingsType));
            Assert.Equal(new[] { "Б: согласование", "А: проверка" }, rows.Select(r => r.WorkflowSettingsTemplate.DisplayName));
            Assert.Equal(new[] { "Заголовок = X", "Дата подписания = " + date.ToLongDateString(), "Договор = Договор 7" }, rows[0].WorkflowSettingsAttrConf);
            Assert.Empty(rows[1].WorkflowSettingsAttrConf);
            Assert.Equal(new[] { f.Document.Id }, filters.Types.Select(t => t.Id));
            Assert.Equal(2, filters.Templates.Count);

            var row = new DistributionMatrixRowViewModel(f.Service, rows[0]);
            Assert.Equal(f.Template1.Id, row.SelectedWorkflowSettingsTemplate.Id);
            row.SelectedWorkflowSettingsTemplate = row.WorkflowSettingsTemplates.Single(t => t.Id == f.Template2.Id);
            row.SaveChanges();
            Assert.Equal(f.Template2.Id, f.Find(rows[0].WorkflowSettings.Id).Attributes["template"]);
            Assert.Equal("А: проверка", row.WorkflowSettingsTemplate);
        }

        [Fact]
        public async Task MatrixRows_BoundWhileLoading_ShowTheirTemplateOnceLoaded()
        {
            var f = new WorkflowFixture();
            foreach (var (name, template) in new[] { ("Т1", f.Template1), ("Т2", f.Template2), ("Т3", f.Template1) })
                f.Host.Add(f.Folder.Id, f.Trigger, new { name, events = 1L, type = "document", template = template.Id, configuration = "{}" });

            // страница связывает строки сразу, пока общий список шаблонов и шаблоны строк ещё загружаются
            WorkflowSettingsRowModel.ResetLoadTemplatesLock();
            var ui = new UiThread();
            var shown = new Dictionary<string, Guid?>();
            var rows = await ui.Run(async () =>
            {
                var list = await f.Service.GetListOfWorkflowSettings(new DmFiltersCache(), f.Find(f.Folder.Id));
                foreach (var row in list.Select(r => new DistributionMatrixRowViewModel(f.Service, r)))
                {
                    shown[row.Model.WorkflowSettingsName] = row.SelectedWorkflowSettingsTemplate?.Id;
                    row.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(row.SelectedWorkflowSettingsTemplate)) shown[row.Model.WorkflowSettingsName] = row.SelectedWorkflowSettingsTemplate?.Id; };
                }
                return list;
            });
            Wait(() => rows.All(r => r.WorkflowSettingsTemplate != null));
            await ui.Run(() => Task.FromResult(0));

            Assert.Equal(new Guid?[] { f.Template1.Id, f.Template2.Id, f.Template1.Id }, new[] { "Т1", "Т2", "Т3" }.Select(n => shown[n]));
        }

        [Fact]
        public async Task WorkflowFromTemplate_IsListedFromTemplateAndFromObject_AndTaskEditsAreStored()
        {
            var f = new WorkflowFixture();
            var document = f.Host.Add(f.Folder.Id, f.Document, new { title = "Документ" });
            var checklist = f.Host.Add(f.Folder.Id, f.Document, new { title = "Чек-лист" });
            var task = new Item { TypeId = f.TaskType.Id, Attachments = new[] { checklist.Id }, Attributes = { { "title", "Проверить" }, { "description", "описание" }, { "executor", new[] { 1 } },
                { "state", f.TaskState.Id }, { "deadlineDateRelativeForTemplate", "2.00:00:00*03:00:00" }, { "deadlineDate", DateTime.MaxValue } } };
            var template = new Item { TypeId = f.WorkflowType.Id, Attributes = { { "title", "Процесс" } }, Attachments = new[] { checklist.Id },
                Children = new[] { new Item { TypeId = f.StageType.Id, Attachments = new[] { checklist.Id }, Children = new[] { task } } } };
            f.Service.WorkflowTriggerService.CreateWorkflowFromTemplate(document, f.Template1.Id, template);

            var fromTemplate = (await f.Service.GetInitiatedWorkflows(new IwFiltersCache(), f.Find(f.Template1.Id))).Single();
            var filters = new IwFiltersCache();
            var fromObject = (await f.Service.GetRelatedWorkflow(filters, f.Find(document.Id))).Single();
            foreach (var model in new[] { fromTemplate, fromObject })
            {
                Assert.Equal(document.Id, model.Source.Id);
                Assert.Equal("Процесс", model.WorkflowTitle);
                Assert.Equal(1L, model.StepOrder);
                Assert.Equal("Проверить", model.TaskTitle);
                Assert.Equal("Иванов И.И.", model.TaskExecutor.DisplayName);
                Assert.Equal("Назначено", model.TaskState.Title);
                Assert.Equal(Valvofen.Client.Base.Utils.DeadlineSplit.Parse("2.00:00:00*03:00:00").GetNewDeadlineFrom(DateTime.UtcNow), model.TaskDeadlineDate);
            }
            Assert.Equal(fromTemplate.Workflow.Id, fromObject.Workflow.Id);
            var fromAttachment = f.Service.GetRelatedWorkflow(new IwFiltersCache(), f.Find(checklist.Id)); // вложение процесса, этапа и задачи
            Assert.Same(fromAttachment, await Task.WhenAny(fromAttachment, Task.Delay(3000)));
            Assert.Equal("Проверить", (await fromAttachment).Single().TaskTitle);
            Assert.Equal(new[] { "Иванов И.И." }, filters.TaskExecutors.Select(p => p.DisplayName));

            // правка строки на вкладке "Связанные процессы"
            var row = new InitiatedWorkflowRowViewModel(f.Service, fromObject);
            row.BeginEdit();
            row.TaskTitle = "отменено";
            var shown = new List<string>();
            row.PropertyChanged += (s, e) => shown.Add(e.PropertyName);
            row.EndEdit(false);
            Assert.Equal("Проверить", row.TaskTitle);
            Assert.Contains("TaskTitle", shown);
            row.BeginEdit();
            row.TaskTitle = "Проверить срочно";
            row.NewWorkflowTitle = "Процесс 2";
            row.EndEdit(true);
            var taskId = fromObject.Workflow.Children.Select(f.Find).Single().Children.Single();
            Assert.Equal("Проверить срочно", f.Find(taskId).Attributes["title"]);
            Assert.Equal("описание", f.Find(taskId).Attributes["description"]);
            Assert.Equal("Процесс 2", f.Find(fromObject.Workflow.Id).Attributes["title"]);

            f.Host.DialogService.OrganisationUnitSelection.Add(f.Host.Repository.OrganisationUnits.Single(u => u.Id == 2));
            row.ChangeTaskExecutor();
            Assert.Equal(new[] { 2 }, f.Find(taskId).Attributes["executor"]);
            Assert.Equal("Петров П.П.", row.TaskExecutor.DisplayName);
        }

        [Fact]
        public void Main_WithRefusedLicence_AddsNoItems()
        {
            var f = new WorkflowFixture();
            var main = new Main(f.Host.Repository, f.Host.Modifier, f.Host.Search, f.Host.DialogService, null, f.Host.LicenseManager, f.Host.EventAggregator, f.Host.PersonalSettings);
            Thread.Sleep(100);
            foreach (var selected in new IDataObject[] { f.Folder, f.Template1 })
            {
                var menu = new ItemsBuilder(new[] { "host" });
                var toolbar = new ItemsBuilder(new[] { "host" });
                main.Build((Ascon.Pilot.SDK.Menu.IMenuBuilder)menu, new ObjectsViewContext(new[] { selected }));
                main.Build((Ascon.Pilot.SDK.Toolbar.IToolbarBuilder)toolbar, new ObjectsViewContext(new[] { selected }));
                Assert.Equal(new[] { "host" }, menu.ItemNames);
                Assert.Equal(new[] { "host" }, toolbar.ItemNames);
            }
        }
    }
}
