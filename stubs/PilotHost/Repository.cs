// Заглушка (stand-in) сервера Pilot-ICE: хранилище объектов в памяти. Ответы на подписку приходят после возврата из Subscribe.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;

namespace PilotHost
{
    /// <summary>
    /// Наблюдаемая последовательность, которая отдаёт значения после подписки: в контексте синхронизации подписчика
    /// (как клиент отдаёт их в поток окна), а без него - в пуле потоков
    /// </summary>
    public class DeferredObservable<T> : IObservable<T>
    {
        private readonly Func<IEnumerable<T>> _values;

        public DeferredObservable(Func<IEnumerable<T>> values)
        {
            _values = values;
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            var subscription = new Subscription();
            void Deliver()
            {
                foreach (var value in _values())
                {
                    if (subscription.IsDisposed)
                        return;
                    observer.OnNext(value);
                }
            }

            var context = SynchronizationContext.Current;
            if (context != null)
                context.Post(_ => Deliver(), null);
            else
                Task.Run(Deliver);
            return subscription;
        }

        private class Subscription : IDisposable
        {
            public bool IsDisposed { get; private set; }
            public void Dispose() => IsDisposed = true;
        }
    }

    /// <summary>
    /// Репозиторий объектов, типов, людей и состояний
    /// </summary>
    public class InMemoryRepository : IObjectsRepository
    {
        private static readonly TypeInfo _noType = new TypeInfo(-1, string.Empty, string.Empty, new IAttribute[0]);
        private readonly ConcurrentDictionary<Guid, DataObject> _objects = new ConcurrentDictionary<Guid, DataObject>();
        private long _version;

        public List<TypeInfo> Types { get; } = new List<TypeInfo>();
        public List<UserState> UserStates { get; } = new List<UserState>();
        public List<UserStateMachine> UserStateMachines { get; } = new List<UserStateMachine>();
        public List<Person> People { get; } = new List<Person>();
        public List<OrganisationUnit> OrganisationUnits { get; } = new List<OrganisationUnit>();
        public ConcurrentDictionary<Guid, byte[]> FileBodies { get; } = new ConcurrentDictionary<Guid, byte[]>();
        public Person CurrentPerson { get; set; }

        /// <summary>Путь к папке Pilot-Storage</summary>
        public string StoragePath { get; set; } = Path.Combine(Path.GetTempPath(), "PilotStorage");

        public InMemoryRepository()
        {
            Root = new DataObject { Id = SystemObjectIds.RootObjectId, Type = _noType, Created = DateTime.UtcNow, Repository = this };
            _objects[Root.Id] = Root;
            OrganisationUnits.Add(new OrganisationUnit { Id = 1, Title = "Инженер", PersonId = 1 });
            CurrentPerson = new Person { Id = 1, DisplayName = "Иванов И.И.", ActualName = "Иванов Иван Иванович", MainPosition = new PositionInfo { Position = 1 } };
            People.Add(CurrentPerson);
        }

        public DataObject Root { get; }

        public IEnumerable<DataObject> Objects => _objects.Values;

        public DataObject Find(Guid id) => _objects.TryGetValue(id, out var obj) ? obj : null;

        public TypeInfo AddType(string name, params IAttribute[] attributes)
        {
            var type = new TypeInfo(Types.Count + 1, name, name, attributes);
            Types.Add(type);
            return type;
        }

        /// <summary>Записать тело файла и вернуть его описание</summary>
        public FileInfo StoreFile(string name, byte[] body, DateTime modified)
        {
            var file = new FileInfo { Id = Guid.NewGuid(), Name = name, Modified = modified };
            using (var md5 = MD5.Create())
                file.Md5 = BitConverter.ToString(md5.ComputeHash(body)).Replace("-", string.Empty).ToLowerInvariant();
            FileBodies[file.Id] = body;
            return file;
        }

        internal void Commit(DataObject obj)
        {
            obj.Repository = this;
            obj.Version = Interlocked.Increment(ref _version);
            _objects[obj.Id] = obj;
        }

        public IType GetType(string name) => Types.FirstOrDefault(t => t.Name == name);
        public IType GetType(int id) => Types.FirstOrDefault(t => t.Id == id);
        public IEnumerable<IType> GetTypes() => Types;
        public IEnumerable<IUserState> GetUserStates() => UserStates;
        public IEnumerable<IUserStateMachine> GetUserStateMachines() => UserStateMachines;
        public IPerson GetCurrentPerson() => CurrentPerson;
        public IPerson GetPerson(int id) => People.FirstOrDefault(p => p.Id == id);
        public IOrganisationUnit GetOrganisationUnit(int id) => OrganisationUnits.FirstOrDefault(o => o.Id == id);

        /// <summary>
        /// Each requested id is sent once, as the object stands when delivery runs, and an id with
        /// no stored object comes back as a NonExistent object. Later commits send nothing further,
        /// whereas a subscription in the Pilot client keeps sending an object again each time it
        /// changes.
        /// </summary>
        public IObservable<IDataObject> SubscribeObjects(IEnumerable<Guid> ids)
        {
            var requested = ids.ToList();
            return new DeferredObservable<IDataObject>(() => requested.Select(id =>
                (IDataObject)Find(id) ?? new DataObject { Id = id, Type = _noType, State = DataState.NonExistent, Repository = this }));
        }

        public string GetStoragePath(Guid id) => Path.Combine(StoragePath, id.ToString());

        public Task MountAsync(Guid id)
        {
            Directory.CreateDirectory(GetStoragePath(id));
            return Task.CompletedTask;
        }
    }
}
