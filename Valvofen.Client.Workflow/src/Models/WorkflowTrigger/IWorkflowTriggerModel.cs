/*
 * Contract that a workflow trigger form binds to. It covers the trigger's name, events, object
 * type and workflow template, and the attribute rows for the chosen type. Changes are announced
 * through property notifications. A validation check and an asynchronous save close the contract.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using Valvofen.Client.Workflow.Enums;
using Valvofen.Client.Workflow.Models.WorkflowTrigger.AttributeRow;

namespace Valvofen.Client.Workflow.Models.WorkflowTrigger
{
    public interface IWorkflowTriggerModel: INotifyPropertyChanged
    {
        Guid? Id { get; }
        string WindowTitle { get; }
        string Name { get; set; }
        WorkflowTriggerEvents Events { get; set; }
        ObservableCollection<IType> Types { get; }
        IType SelectedType { get; set; }
        ObservableCollection<WorkflowTemplate> Templates { get; }
        WorkflowTemplate SelectedTemplate { get; set; }
        IReadOnlyList<IAttributeRowModel> Attributes { get; }
        bool FieldValidation();
        Task<bool> SaveChanges();
    }
}
