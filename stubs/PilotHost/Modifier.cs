// Заглушка (stand-in) сервера Pilot-ICE: изменения копятся в построителях и попадают в хранилище при Apply().
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ascon.Pilot.SDK;

namespace PilotHost
{
    /// <summary>
    /// Изменение объектов
    /// </summary>
    public class InMemoryModifier : IObjectModifier
    {
        private readonly InMemoryRepository _repository;
        private readonly List<ObjectBuilder> _builders = new List<ObjectBuilder>();
        private readonly List<Action<Func<Guid, DataObject>>> _links = new List<Action<Func<Guid, DataObject>>>();

        public InMemoryModifier(InMemoryRepository repository)
        {
            _repository = repository;
        }

        /// <summary>Вызывается после Apply() с новыми и изменёнными объектами (новый объект, прежняя версия или null)</summary>
        public event Action<IReadOnlyList<KeyValuePair<IDataObject, IDataObject>>> Applied;

        public IObjectBuilder Create(IDataObject parent, IType type) => Create(Guid.NewGuid(), parent.Id, type);

        public IObjectBuilder Create(Guid parentId, IType type) => Create(Guid.NewGuid(), parentId, type);

        public IObjectBuilder Create(Guid id, IDataObject parent, IType type) => Create(id, parent.Id, type);

        private IObjectBuilder Create(Guid id, Guid parentId, IType type)
        {
            var obj = new DataObject
            {
                Id = id, ParentId = parentId, Type = type, Created = DateTime.UtcNow,
                Creator = _repository.CurrentPerson, Repository = _repository
            };
            var builder = new ObjectBuilder(_repository, obj, true);
            _builders.Add(builder);
            return builder;
        }

        public IObjectBuilder Edit(IDataObject obj)
        {
            var existing = _builders.FirstOrDefault(b => b.Object.Id == obj.Id);
            if (existing != null)
                return existing;

            var builder = new ObjectBuilder(_repository, (_repository.Find(obj.Id) ?? (DataObject)obj).Clone(), false);
            _builders.Add(builder);
            return builder;
        }

        public void CreateLink(IRelation relation1, IRelation relation2)
        {
            _links.Add(get =>
            {
                get(relation1.TargetId)?.RelationList.Add(Copy(relation2));
                get(relation2.TargetId)?.RelationList.Add(Copy(relation1));
            });
        }

        public void RemoveLink(IDataObject obj, IRelation relation)
        {
            _links.Add(get =>
            {
                get(obj.Id)?.RelationList.RemoveAll(r => r.Id == relation.Id);
                get(relation.TargetId)?.RelationList.RemoveAll(r => r.Id == relation.Id);
            });
        }

        public void DeletePermanently(Guid id)
        {
            var builder = (ObjectBuilder)Edit(_repository.Find(id));
            builder.Object.StateInfo.State = ObjectState.DeletedPermanently;
        }

        public void Apply()
        {
            var changed = new Dictionary<Guid, DataObject>();
            DataObject Get(Guid id)
            {
                if (changed.TryGetValue(id, out var obj))
                    return obj;
                var builder = _builders.FirstOrDefault(b => b.Object.Id == id);
                obj = builder?.Object ?? _repository.Find(id)?.Clone();
                if (obj != null)
                    changed[id] = obj;
                return obj;
            }

            var created = new HashSet<Guid>(_builders.Where(b => b.IsNew).Select(b => b.Object.Id));
            foreach (var builder in _builders)
            {
                var obj = Get(builder.Object.Id);
                if (builder.IsNew && obj.ParentId != Guid.Empty)
                    Get(obj.ParentId)?.ChildList.Add(obj.Id);
            }

            foreach (var link in _links)
                link(Get);

            var result = new List<KeyValuePair<IDataObject, IDataObject>>();
            foreach (var obj in changed.Values)
            {
                var old = created.Contains(obj.Id) ? null : _repository.Find(obj.Id);
                if (obj.StateInfo.State == ObjectState.DeletedPermanently)
                    _repository.Find(obj.ParentId)?.ChildList.Remove(obj.Id);
                _repository.Commit(obj);
                result.Add(new KeyValuePair<IDataObject, IDataObject>(obj, old));
            }

            Clear();
            Applied?.Invoke(result);
        }

        public void Clear()
        {
            _builders.Clear();
            _links.Clear();
        }

        private static Relation Copy(IRelation relation) =>
            new Relation { Id = relation.Id, Name = relation.Name, Type = relation.Type, TargetId = relation.TargetId };
    }

    /// <summary>
    /// Построитель изменений одного объекта
    /// </summary>
    public class ObjectBuilder : IObjectBuilder
    {
        private readonly InMemoryRepository _repository;
        private FilesSnapshot _snapshot;

        public ObjectBuilder(InMemoryRepository repository, DataObject obj, bool isNew)
        {
            _repository = repository;
            Object = obj;
            IsNew = isNew;
        }

        public DataObject Object { get; }
        public bool IsNew { get; }
        public IDataObject DataObject => Object;

        public IObjectBuilder SetAttribute(string name, string value) => SetAttributeAsObject(name, value);
        public IObjectBuilder SetAttribute(string name, int value) => SetAttributeAsObject(name, (long)value);
        public IObjectBuilder SetAttribute(string name, long value) => SetAttributeAsObject(name, value);
        public IObjectBuilder SetAttribute(string name, DateTime value) => SetAttributeAsObject(name, value);
        public IObjectBuilder SetAttribute(string name, Guid value) => SetAttributeAsObject(name, value);
        public IObjectBuilder SetAttribute(string name, int[] value) => SetAttributeAsObject(name, value);

        public IObjectBuilder SetAttributeAsObject(string name, object value)
        {
            if (value == null)
                Object.Attributes.Remove(name);
            else
                Object.Attributes[name] = value is int intValue ? (long)intValue : value;
            return this;
        }

        public IObjectBuilder AddFile(string path)
        {
            using (var stream = File.OpenRead(path))
                return AddFile(Path.GetFileName(path), stream, File.GetCreationTimeUtc(path), File.GetLastAccessTimeUtc(path), File.GetLastWriteTimeUtc(path));
        }

        public IObjectBuilder AddFile(string name, Stream stream, DateTime created, DateTime accessed, DateTime modified)
            => AddOrReplaceFile(name, stream, null, created, accessed, modified);

        public IObjectBuilder AddOrReplaceFile(string name, Stream stream, IFile replacedFile, DateTime created, DateTime accessed, DateTime modified)
        {
            var body = new MemoryStream();
            stream.CopyTo(body);
            var snapshot = GetSnapshot();
            if (replacedFile != null)
                snapshot.FileList.RemoveAll(f => f.Id == replacedFile.Id);
            snapshot.FileList.Add(_repository.StoreFile(name, body.ToArray(), modified));
            return this;
        }

        public IObjectBuilder CreateFileSnapshot(string reason)
        {
            GetSnapshot().Reason = reason;
            return this;
        }

        private FilesSnapshot GetSnapshot()
        {
            if (_snapshot != null)
                return _snapshot;

            _snapshot = new FilesSnapshot { Created = DateTime.UtcNow, FileList = new List<IFile>(Object.ActualFileSnapshot.Files) };
            Object.Snapshots.Add(_snapshot);
            return _snapshot;
        }
    }
}
