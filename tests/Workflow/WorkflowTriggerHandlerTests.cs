using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using Valvofen.Client.Workflow;
using Xunit;

namespace Valvofen.Client.Tests.Workflow
{
    public class WorkflowTriggerHandlerTests
    {
        /// <summary>Запоминает изменения, которые хост передаёт обработчикам после Apply()</summary>
        private class Recorder : IObjectChangeHandler
        {
            public IReadOnlyList<DataObjectChange> Changes { get; private set; }
            public void OnChanged(IEnumerable<DataObjectChange> changes) => Changes = changes.ToList();
        }

        private static readonly DateTime _date = new DateTime(2026, 3, 1);

        /// <summary>Шаблон "процесс - этап - задача" и триггер на создание документа с условиями по четырём видам атрибутов</summary>
        private static (WorkflowFixture f, WorkflowTriggerHandler handler, Recorder recorder, IDataObject trigger) Setup()
        {
            var f = new WorkflowFixture();
            f.Host.Modifier.Edit(f.Template1).SetAttribute(WorkflowFixture.TEMPLATE_VALUE,
                $"<Item TypeId=\"{f.WorkflowType.Id}\"><Attribute Name=\"title\">Согласование</Attribute><Item TypeId=\"{f.StageType.Id}\">" +
                $"<Item TypeId=\"{f.TaskType.Id}\"><Attribute Name=\"title\">Проверить</Attribute><Attribute Name=\"executor\" Type=\"int[]\">1</Attribute></Item></Item></Item>");
            f.Host.Modifier.Apply();
            var trigger = f.Host.Add(f.Folder.Id, f.Trigger, new { name = "Т", events = 1L, type = "document", template = f.Template1.Id,
                configuration = $"{{\"title\":\"X\",\"date_of_signing\":\"{_date.Ticks}\",\"ref_contract\":\"{f.Contract.Id}\",\"stage\":\"Р\"}}" });
            var recorder = new Recorder();
            f.Host.Subscribe(recorder);
            var handler = new WorkflowTriggerHandler(f.Host.Repository, f.Host.Modifier, f.Host.Search, f.Host.DialogService, f.Host.TaskTemplateParser, f.Host.LicenseManager, f.Host.EventAggregator);
            return (f, handler, recorder, trigger);
        }

        private static IDataObject AddDocument(WorkflowFixture f, string title) =>
            f.Host.Add(f.Folder.Id, f.Document, new { title, date_of_signing = _date, ref_contract = new[] { f.Contract.Id.ToString() }, stage = "Р" });

        private static IDataObject[] Workflows(WorkflowFixture f) => f.Host.Repository.Objects.Where(o => o.Type == f.WorkflowType).ToArray();

        [Fact]
        public async Task MatchingNewObject_GetsWorkflowLinkedToObjectAndTemplate()
        {
            var (f, handler, recorder, _) = Setup();
            var document = AddDocument(f, "X");
            await handler.StartWorkflows(recorder.Changes);

            var workflow = Workflows(f).Single();
            Assert.Equal("Согласование", workflow.Attributes["title"]);
            var stage = f.Find(workflow.Children.Single());
            Assert.Equal(1L, stage.Attributes["order"]);
            var task = f.Find(stage.Children.Single());
            Assert.Equal("Проверить", task.Attributes["title"]);
            Assert.Equal(new[] { 1 }, task.Attributes["executor"]);
            Assert.Contains(task.Relations, r => r.Type == ObjectRelationType.Child && r.TargetId == document.Id);
            Assert.Contains(f.Find(document.Id).Relations, r => r.Type == ObjectRelationType.Child && r.TargetId == task.Id);
            Assert.Contains(f.Find(f.Template1.Id).Relations, r => r.Name == "TemplateWorkflow_Workflow" && r.TargetId == workflow.Id);
        }

        [Fact]
        public async Task DifferentAttributeOrUnnamedEvent_StartsNothing_UntilTriggerNamesTheEvent()
        {
            var (f, handler, recorder, trigger) = Setup();
            AddDocument(f, "Y");
            await handler.StartWorkflows(recorder.Changes);
            Assert.Empty(Workflows(f));

            var document = f.Host.Add(f.Folder.Id, f.Document, new { title = "X", date_of_signing = _date.AddDays(1), ref_contract = new[] { f.Contract.Id.ToString() }, stage = "Р" });
            await handler.StartWorkflows(recorder.Changes);
            Assert.Empty(Workflows(f));

            f.Host.Modifier.Edit(document).SetAttribute("date_of_signing", _date);
            f.Host.Modifier.Apply();
            await handler.StartWorkflows(recorder.Changes); // изменение, а триггер назван только на создание
            Assert.Empty(Workflows(f));

            f.Host.Modifier.Edit(trigger).SetAttribute("events", 3L);
            f.Host.Modifier.Apply();
            f.Host.Modifier.Edit(document).SetAttribute("code", "D-1");
            f.Host.Modifier.Apply();
            await handler.StartWorkflows(recorder.Changes);
            Assert.Single(Workflows(f));
            await handler.StartWorkflows(recorder.Changes); // Apply() процесса: документ получил связь с задачей, атрибуты те же
            Assert.Single(Workflows(f));
        }

        [Fact]
        public void HostCallsHandlerAfterApply_WithRefusedLicence_StartsNothing()
        {
            var (f, handler, _, _) = Setup();
            f.Host.Subscribe(handler);
            Thread.Sleep(100);
            AddDocument(f, "X");
            Thread.Sleep(200);
            Assert.Empty(Workflows(f));
        }
    }
}
