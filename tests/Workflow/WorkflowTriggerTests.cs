/*
 * Drives the trigger window's view model through creating a trigger in a fixture folder and then
 * editing it. It checks the stored name, events value, type, template id and the JSON
 * configuration of attribute-row values. TriggerViewModel only exposes the window's model, so
 * creation can call the service's create step directly. The edit window is built on a UI thread
 * and waits for its asynchronous loads before values are read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using Valvofen.Client.Workflow.Enums;
using Valvofen.Client.Workflow.Models.WorkflowTrigger;
using Valvofen.Client.Workflow.ViewModels.WorkflowTrigger;
using Valvofen.Client.Workflow.ViewModels.WorkflowTrigger.AttributeRow;
using Xunit;
using static Valvofen.Client.Tests.Workflow.WorkflowFixture;

namespace Valvofen.Client.Tests.Workflow
{
    public class WorkflowTriggerTests
    {
        private static IDataObject[] Triggers(WorkflowFixture f) =>
            f.Find(f.Folder.Id).Children.Select(f.Find).Where(o => o.Type == f.Trigger).ToArray();

        /// <summary>
        /// Picks a row by both type and header. Single fails if a header is missing or repeated.
        /// </summary>
        private static T Row<T>(WorkflowTriggerControlViewModel vm, string header) => vm.Attributes.OfType<T>().Single(r => ((IAttributeRowViewModel)r).Header == header);

        [Fact]
        public async Task CreateAndEditTrigger_StoresNameEventsTypeTemplateAndConfiguration()
        {
            var f = new WorkflowFixture();
            // окно "Создать настройки маршрута" на папке триггеров (Main)
            var vm = new TriggerViewModel(f.Service.WorkflowTriggerService, WorkflowTriggerShowModes.Create, f.Folder);
            // Templates load asynchronously, so Wait polls until the first template by name is
            // selected.
            Wait(() => vm.SelectedTemplate != null);
            Assert.Equal(f.Template2.Id, vm.SelectedTemplate.Value.Id); // первый по имени шаблона
            // With no name, event or type yet, the command cannot run.
            Assert.False(vm.CreateOrUpdateCommand.CanExecute());
            vm.Name = "Договорные";
            vm.IsCreateEvent = true;
            vm.SelectedType = vm.Types.Single(t => t.Name == "document");
            vm.SelectedTemplate = vm.Templates.Single(t => t.Value.Id == f.Template1.Id);
            Assert.Equal(new[] { "Заголовок", "Дата подписания", "Договор", "Стадия" }, vm.Attributes.Select(a => a.Header));
            Assert.Equal("Р", Row<AttributeComboBoxRowViewModel>(vm, "Стадия").Value); // DefaultItemIndex="2" - второй элемент
            Row<AttributeStringRowViewModel>(vm, "Заголовок").Value = "X";
            var date = new DateTime(2026, 3, 1);
            Row<AttributeDateTimeRowViewModel>(vm, "Дата подписания").Value = date;
            // Queues the contract in the test dialog, so the row's Select command picks it as if
            // the user chose it.
            f.Host.DialogService.ReferenceBookSelection.Add(f.Contract);
            Row<AttributeReferenceBookRowViewModel>(vm, "Договор").Select.Execute();
            Assert.True(vm.CreateOrUpdateCommand.CanExecute());
            // SaveChanges сначала вызывает CheckWorkflowTriggerExists, который под Mono не компилируется (MessageBox, WPF):
            // здесь выполняется следующий за проверкой шаг SaveChanges
            f.Service.WorkflowTriggerService.CreateWorkflowTrigger((CreateWorkflowTriggerModel)vm.TriggerModel);

            var trigger = Triggers(f).Single();
            Assert.Equal("Договорные", trigger.Attributes["name"]);
            Assert.Equal((long)WorkflowTriggerEvents.Create, trigger.Attributes["events"]);
            Assert.Equal("document", trigger.Attributes["type"]);
            Assert.Equal(f.Template1.Id, trigger.Attributes["template"]);
            // Every row is stored as a string: the date as its Ticks, the reference as the object
            // id, and the combo box as its chosen value.
            Assert.Equal(new Dictionary<string, string> { { "title", "X" }, { "date_of_signing", date.Ticks.ToString() }, { "ref_contract", f.Contract.Id.ToString() }, { "stage", "Р" } },
                JsonSerializer.Deserialize<Dictionary<string, string>>((string)trigger.Attributes["configuration"]));

            // окно "Правка настроек" на триггере: значения читаются обратно и сохраняются изменёнными
            var edit = await new UiThread().Run(() => Task.FromResult(new WorkflowTriggerViewModel(f.Service.WorkflowTriggerService, WorkflowTriggerShowModes.Edit, trigger)));
            // The reference row resolves its stored id asynchronously, so the test also waits for
            // that value before asserting.
            Wait(() => edit.SelectedTemplate != null && Row<AttributeReferenceBookRowViewModel>(edit, "Договор").Value != null);
            Assert.Equal(f.Template1.Id, edit.SelectedTemplate.Value.Id);
            Assert.True(edit.IsCreateEvent && !edit.IsChangeEvent);
            Assert.Equal(date, Row<AttributeDateTimeRowViewModel>(edit, "Дата подписания").Value);
            Assert.Equal(f.Contract.Id, Row<AttributeReferenceBookRowViewModel>(edit, "Договор").Value.Id);
            edit.Name = "Договорные 2";
            edit.IsCreateEvent = false;
            edit.IsChangeEvent = true;
            edit.SelectedTemplate = edit.Templates.Single(t => t.Value.Id == f.Template2.Id);
            // Resetting the reference and choosing the "- NOT VALUE -" item removes both keys from
            // the saved configuration. The title and date rows keep their values after the
            // template switch.
            Row<AttributeReferenceBookRowViewModel>(edit, "Договор").Reset.Execute();
            Row<AttributeComboBoxRowViewModel>(edit, "Стадия").Value = "- NOT VALUE -";
            edit.CreateOrUpdateCommand.Execute();

            trigger = Triggers(f).Single();
            Assert.Equal("Договорные 2", trigger.Attributes["name"]);
            // Clearing create and setting change replaces the stored events value rather than
            // combining the two.
            Assert.Equal((long)WorkflowTriggerEvents.Change, trigger.Attributes["events"]);
            Assert.Equal(f.Template2.Id, trigger.Attributes["template"]);
            Assert.Equal(new Dictionary<string, string> { { "title", "X" }, { "date_of_signing", date.Ticks.ToString() } },
                JsonSerializer.Deserialize<Dictionary<string, string>>((string)trigger.Attributes["configuration"]));
        }
    }

    /// <summary>Модель окна с доступом к модели триггера (её SaveChanges вызывает команда окна)</summary>
    public class TriggerViewModel : WorkflowTriggerViewModel
    {
        public TriggerViewModel(Valvofen.Client.Workflow.Services.WorkflowTriggerService service, WorkflowTriggerShowModes showMode, IDataObject selectedObject)
            : base(service, showMode, selectedObject)
        {
        }

        /// <summary>
        /// Exposes the base window's model, so the test can pass it to the service as a create
        /// model.
        /// </summary>
        public IWorkflowTriggerModel TriggerModel => Model;
    }
}
