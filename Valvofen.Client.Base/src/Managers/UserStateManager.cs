/*
 * Keeps an in-memory table of the repository's user states keyed by id, loaded at construction and
 * reloaded by Refresh, with lookups by id, name or title.
 */
using Ascon.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvofen.Client.Base.Managers
{
    public class UserStateManager
    {
        private readonly IObjectsRepository _objectsRepository;

        /// <summary>
        /// Every lookup reads this table and never the repository, so it can lag behind until
        /// Refresh is called.
        /// </summary>
        private Dictionary<Guid, IUserState> _userStates;

        // возвращает состояние по его идентификатору
        public IUserState GetById(Guid id)
        {
            if (!_userStates.ContainsKey(id))
                return null;
            return _userStates[id];
        }

        public bool TryGetValueById(Guid id, out IUserState userState) =>
            _userStates.TryGetValue(id, out userState);

        // возвращает состояние по его имени (или по заголовку)
        public IUserState GetByName(string name)
        {
            // Uses an exact, case-sensitive match on Name first and tries Title only when no name
            // matches; returns null if neither matches.
            return _userStates.Values.FirstOrDefault(x => x.Name.Equals(name)) ?? _userStates.Values.FirstOrDefault(x => x.Title.Equals(name));
        }

        // возвращает все состояния
        public IReadOnlyCollection<IUserState> GetAll()
        {
            return _userStates.Values;
        }

        public UserStateManager(IObjectsRepository objectsRepository)
        {
            _objectsRepository = objectsRepository;

            Refresh();
        }

        public void Refresh()
        {
            // Replaces the table wholesale, so a collection returned earlier by GetAll keeps the
            // old states. ToDictionary throws if two states share an id.
            _userStates = _objectsRepository.GetUserStates().ToDictionary(k => k.Id, v => v);
        }
    }
}
