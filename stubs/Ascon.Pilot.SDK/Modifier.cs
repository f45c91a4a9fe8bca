// Заглушка (stand-in) Ascon.Pilot.SDK: репозиторий, изменение объектов и файлы.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Ascon.Pilot.SDK
{
    public interface IObjectsRepository
    {
        IType GetType(string name);
        IType GetType(int id);
        IEnumerable<IType> GetTypes();
        IEnumerable<IUserState> GetUserStates();
        IEnumerable<IUserStateMachine> GetUserStateMachines();
        IPerson GetCurrentPerson();
        IPerson GetPerson(int id);
        IOrganisationUnit GetOrganisationUnit(int id);
        IObservable<IDataObject> SubscribeObjects(IEnumerable<Guid> ids);
        string GetStoragePath(Guid id);
        Task MountAsync(Guid id);
    }

    public interface IObjectModifier
    {
        IObjectBuilder Create(IDataObject parent, IType type);
        IObjectBuilder Create(Guid parentId, IType type);
        IObjectBuilder Create(Guid id, IDataObject parent, IType type);
        IObjectBuilder Edit(IDataObject obj);
        void CreateLink(IRelation relation1, IRelation relation2);
        void RemoveLink(IDataObject obj, IRelation relation);
        void DeletePermanently(Guid id);
        void Apply();
        void Clear();
    }

    public interface IObjectBuilder
    {
        IDataObject DataObject { get; }
        IObjectBuilder SetAttribute(string name, string value);
        IObjectBuilder SetAttribute(string name, int value);
        IObjectBuilder SetAttribute(string name, long value);
        IObjectBuilder SetAttribute(string name, DateTime value);
        IObjectBuilder SetAttribute(string name, Guid value);
        IObjectBuilder SetAttribute(string name, int[] value);

        /// <summary>Установить значение атрибута любого поддерживаемого типа</summary>
        IObjectBuilder SetAttributeAsObject(string name, object value);
        IObjectBuilder AddFile(string path);
        IObjectBuilder AddFile(string name, Stream stream, DateTime created, DateTime accessed, DateTime modified);
        IObjectBuilder AddOrReplaceFile(string name, Stream stream, IFile replacedFile, DateTime created, DateTime accessed, DateTime modified);
        IObjectBuilder CreateFileSnapshot(string reason);
    }

    public interface IFileProvider
    {
        Stream OpenRead(IFile file);
    }

    public enum PilotStorageCommand { Publish }

    public interface IPilotStorageCommandController
    {
        void Execute(PilotStorageCommand command, string[] paths);
    }
}
