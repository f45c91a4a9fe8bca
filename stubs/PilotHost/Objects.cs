// Заглушка (stand-in) сервера Pilot-ICE: объекты, типы, атрибуты, файлы, люди и состояния в памяти.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ascon.Pilot.SDK;

namespace PilotHost
{
    /// <summary>
    /// Атрибут типа
    /// </summary>
    public class AttributeInfo : IAttribute
    {
        public AttributeInfo(string name, AttributeType type, string title = null, string configuration = null, bool isObligatory = false, bool isService = false)
        {
            Name = name;
            Type = type;
            Title = title ?? name;
            Configuration = configuration;
            IsObligatory = isObligatory;
            IsService = isService;
        }

        public string Name { get; }
        public string Title { get; }
        public AttributeType Type { get; }
        public bool IsObligatory { get; }
        public bool IsService { get; }
        public int DisplaySortOrder { get; set; }
        public string Configuration { get; }
        public string Configuration2() => Configuration;
    }

    /// <summary>
    /// Тип объекта
    /// </summary>
    public class TypeInfo : IType
    {
        public TypeInfo(int id, string name, string title, IEnumerable<IAttribute> attributes, string displayAttribute = null)
        {
            Id = id;
            Name = name;
            Title = title ?? name;
            Attributes = attributes.ToList().AsReadOnly();
            DisplayAttribute = displayAttribute ?? Attributes.FirstOrDefault(a => a.Type == AttributeType.String)?.Name ?? "$Title";
        }

        public int Id { get; }
        public string Name { get; }
        public string Title { get; }
        public bool IsMountable { get; set; }
        public bool IsProject { get; set; }
        public bool IsDeleted { get; set; }
        public List<int> ChildTypes { get; } = new List<int>();
        public ReadOnlyCollection<int> Children => ChildTypes.AsReadOnly();
        public ReadOnlyCollection<IAttribute> Attributes { get; }

        /// <summary>Атрибут, из которого берётся отображаемое имя объекта</summary>
        public string DisplayAttribute { get; }
    }

    public class StateInfo : IStateInfo
    {
        public ObjectState State { get; set; }
    }

    /// <summary>
    /// Файл объекта (тело хранится в хранилище файлов хоста)
    /// </summary>
    public class FileInfo : IFile
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Md5 { get; set; }
        public DateTime Modified { get; set; }
    }

    public class FilesSnapshot : IFilesSnapshot
    {
        public DateTime Created { get; set; }
        public string Reason { get; set; }
        public List<IFile> FileList { get; set; } = new List<IFile>();
        public ReadOnlyCollection<IFile> Files => FileList.AsReadOnly();
    }

    /// <summary>
    /// Объект Pilot в памяти
    /// </summary>
    public class DataObject : IDataObject
    {
        internal InMemoryRepository Repository { get; set; }

        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public IType Type { get; set; }
        public IDictionary<string, object> Attributes { get; set; } = new Dictionary<string, object>();
        public DateTime Created { get; set; }
        public IPerson Creator { get; set; }
        public List<Guid> ChildList { get; set; } = new List<Guid>();
        public List<IRelation> RelationList { get; set; } = new List<IRelation>();
        public DataState State { get; set; } = DataState.Loaded;
        public StateInfo StateInfo { get; set; } = new StateInfo();
        public List<FilesSnapshot> Snapshots { get; set; } = new List<FilesSnapshot>();
        public long Version { get; set; }

        public string DisplayName =>
            Type is TypeInfo type && Attributes.TryGetValue(type.DisplayAttribute, out var value) ? value?.ToString() ?? string.Empty
            : Attributes.TryGetValue("$Title", out var title) ? title?.ToString() : string.Empty;

        public ReadOnlyCollection<Guid> Children => ChildList.AsReadOnly();
        public ReadOnlyCollection<IRelation> Relations => RelationList.AsReadOnly();
        public IStateInfo ObjectStateInfo => StateInfo;
        public IFilesSnapshot ActualFileSnapshot => Snapshots.LastOrDefault() ?? new FilesSnapshot { Created = Created };
        public ReadOnlyCollection<IFile> Files => ActualFileSnapshot.Files;

        public IEnumerable<Guid> Context()
        {
            var path = new List<Guid>();
            for (var current = this; current != null; current = Repository?.Find(current.ParentId))
            {
                path.Insert(0, current.Id);
                if (current.ParentId == Guid.Empty || current.ParentId == current.Id)
                    break;
            }
            return path;
        }

        public long LastChange() => Version;

        /// <summary>Копия объекта для изменения</summary>
        public DataObject Clone()
        {
            var copy = (DataObject)MemberwiseClone();
            copy.Attributes = new Dictionary<string, object>(Attributes);
            copy.ChildList = new List<Guid>(ChildList);
            copy.RelationList = new List<IRelation>(RelationList);
            copy.StateInfo = new StateInfo { State = StateInfo.State };
            copy.Snapshots = new List<FilesSnapshot>(Snapshots);
            return copy;
        }
    }

    public class UserState : IUserState
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Title { get; set; }
        public byte[] Icon { get; set; }
        public UserStateColorNames Color { get; set; }
        public bool IsDeleted { get; set; }
    }

    public class Transition : ITransition
    {
        public Guid StateTo { get; set; }
    }

    /// <summary>
    /// Машина состояний: первый ключ переходов - начальное состояние
    /// </summary>
    public class UserStateMachine : IUserStateMachine
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public IDictionary<Guid, IEnumerable<ITransition>> StateTransitions { get; set; } = new Dictionary<Guid, IEnumerable<ITransition>>();
    }

    public class PositionInfo : IPosition
    {
        public int Position { get; set; }
    }

    public class Person : IPerson
    {
        public int Id { get; set; }
        public string DisplayName { get; set; }
        public string ActualName { get; set; }
        public IPosition MainPosition { get; set; }
    }

    public class OrganisationUnit : IOrganisationUnit
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public int PersonId { get; set; }
        public int Person() => PersonId;
    }
}
