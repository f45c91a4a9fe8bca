// Заглушка (stand-in) Ascon.Pilot.SDK: интерфейсы объектов, типов и атрибутов клиента Pilot-ICE,
// только с теми членами, которые вызывает код Valvofen.Client. Реализации даёт хост-заглушка stubs/PilotHost.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ascon.Pilot.SDK
{
    public enum DataState { Loaded, NonExistent }

    public enum ObjectState { Alive, Frozen, InRecycleBin, DeletedPermanently }

    public enum ObjectRelationType { Plain, Link, SourceFiles, Child, Manual, Assignment, ReferenceSource }

    public enum AttributeType { Integer, Double, DateTime, String, Decimal, Numerator, UserState, OrgUnit, ElementBook, Array }

    public enum UserStateColorNames { }

    public interface IDataObject
    {
        Guid Id { get; }
        Guid ParentId { get; }
        IType Type { get; }
        string DisplayName { get; }
        IDictionary<string, object> Attributes { get; }
        DateTime Created { get; }
        IPerson Creator { get; }
        ReadOnlyCollection<Guid> Children { get; }
        ReadOnlyCollection<IRelation> Relations { get; }
        DataState State { get; }
        IStateInfo ObjectStateInfo { get; }
        ReadOnlyCollection<IFile> Files { get; }
        IFilesSnapshot ActualFileSnapshot { get; }

        /// <summary>Идентификаторы объекта и его предков</summary>
        IEnumerable<Guid> Context();

        /// <summary>Номер последнего изменения объекта</summary>
        long LastChange();
    }

    public interface IStateInfo
    {
        ObjectState State { get; }
    }

    public interface IType
    {
        int Id { get; }
        string Name { get; }
        string Title { get; }
        bool IsMountable { get; }
        bool IsProject { get; }
        bool IsDeleted { get; }
        ReadOnlyCollection<int> Children { get; }
        ReadOnlyCollection<IAttribute> Attributes { get; }
    }

    public interface IAttribute
    {
        string Name { get; }
        string Title { get; }
        AttributeType Type { get; }
        bool IsObligatory { get; }
        bool IsService { get; }
        int DisplaySortOrder { get; }
        string Configuration { get; }

        /// <summary>Конфигурация атрибута (XML)</summary>
        string Configuration2();
    }

    public interface IFile
    {
        Guid Id { get; }
        string Name { get; }
        string Md5 { get; }
        DateTime Modified { get; }
    }

    public interface IFilesSnapshot
    {
        DateTime Created { get; }
        ReadOnlyCollection<IFile> Files { get; }
    }

    public interface IRelation
    {
        Guid Id { get; }
        string Name { get; }
        ObjectRelationType Type { get; }
        Guid TargetId { get; }
    }

    /// <summary>
    /// Связь между объектами
    /// </summary>
    public class Relation : IRelation
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public ObjectRelationType Type { get; set; }
        public Guid TargetId { get; set; }
    }

    public interface IUserState
    {
        Guid Id { get; }
        string Name { get; }
        string Title { get; }
        byte[] Icon { get; }
        UserStateColorNames Color { get; }
        bool IsDeleted { get; }
    }

    public interface ITransition
    {
        Guid StateTo { get; }
    }

    public interface IUserStateMachine
    {
        Guid Id { get; }
        IDictionary<Guid, IEnumerable<ITransition>> StateTransitions { get; }
    }

    public interface IPerson
    {
        int Id { get; }
        string DisplayName { get; }
        string ActualName { get; }
        IPosition MainPosition { get; }
    }

    public interface IPosition
    {
        int Position { get; }
    }

    public interface IOrganisationUnit
    {
        int Id { get; }
        string Title { get; }

        /// <summary>Идентификатор человека, занимающего должность</summary>
        int Person();
    }

    public static class SystemObjectIds
    {
        public static readonly Guid RootObjectId = new Guid("00000001-0001-0001-0001-000000000001");
    }

    public static class SystemStates
    {
        public static readonly Guid TASK_NONE_STATE_ID = new Guid("d8ae8c3a-6f46-45d2-835b-563fe2b47acd");
    }

    /// <summary>
    /// Контекст панели объектов: выделенные объекты
    /// </summary>
    public class ObjectsViewContext
    {
        public ObjectsViewContext(IEnumerable<IDataObject> selectedObjects)
        {
            SelectedObjects = selectedObjects;
        }

        public IEnumerable<IDataObject> SelectedObjects { get; }
    }
}
