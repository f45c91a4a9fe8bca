/*
 * Turns a Pilot data object into a dictionary that maps macro strings to display values, following
 * the macro trees held by MacroManager. Only trees whose root part equals the object's type name
 * are used. Each child part is resolved as a plain attribute, as the parent object, or as related
 * objects, and parent and relation parts recurse to any depth. Values are converted to text:
 * element-book references become joined display names, org units become "person (title)", and user
 * states become UserStateInfo. Several values landing on one key are joined with "|". Element-book
 * objects and per-type attribute definitions are cached across calls until cleared.
 */
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.Extensions;
using Valvofen.Client.Base.Loaders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Valvofen.Client.Base.Managers
{
    public abstract class ExportManager
    {
        /// <summary>
        /// Joins several values in one cell. For example, two element-book names A and B become
        /// "A|B".
        /// </summary>
        private const string VALUE_SEPARATOR = "|";
        /// <summary>
        /// Applied only when DateTimes are merged into a joined string. A single DateTime value is
        /// returned unformatted.
        /// </summary>
        private const string DATE_TIME_FORMAT = "dd.MM.yyyy";
        /// <summary>
        /// Element-book objects by id. It is filled by AddMissingDataObjects and emptied only by
        /// InternalClearCache.
        /// </summary>
        private readonly Dictionary<Guid, IDataObject> _dataObjectByGuid;
        private readonly IObjectsRepository _repository;
        /// <summary>
        /// When true, Convert creates a UserStateManager the first time a UserState attribute is
        /// met and none was supplied.
        /// </summary>
        private readonly bool _createUserStateManagerAsNeeded;
        private UserStateManager _userStateManager;

        /// <summary>
        /// Attribute definitions keyed by type name, then attribute name. RegisterTypeAttributes
        /// fills it lazily.
        /// </summary>
        protected readonly IDictionary<string, IReadOnlyDictionary<string, IAttribute>> InternalRegisteredAttributes;
        protected readonly MacroManager InternalMacroManager;

        /// <summary>
        /// Chains with the flag false and then stores the given manager, so lazy creation is not
        /// used on this path.
        /// </summary>
        protected ExportManager(IObjectsRepository repository, UserStateManager userStateManager)
            : this(repository, false)
        {
            _userStateManager = userStateManager;
        }

        protected ExportManager(IObjectsRepository repository, bool createUserStateManagerAsNeeded)
        {
            _repository = repository;
            _createUserStateManagerAsNeeded = createUserStateManagerAsNeeded;
            _dataObjectByGuid = new Dictionary<Guid, IDataObject>();

            InternalRegisteredAttributes = new Dictionary<string, IReadOnlyDictionary<string, IAttribute>>();
            // The dictionary is created first and then handed to MacroManager by ref, so both
            // objects work with this class's lookup table.
            InternalMacroManager = new MacroManager(repository, ref InternalRegisteredAttributes);
        }

        protected void InternalClearCache()
        {
            _dataObjectByGuid.Clear();
        }

        /// <summary>
        /// Each matching child part chooses its own path: Parent, Relation, or a plain attribute
        /// name. Results from all children are merged into one dictionary keyed by macro.
        /// </summary>
        protected async Task<Dictionary<string, object>> InternalCollectAttributeValues(IDataObject dataObject, CancellationToken token)
        {
            var result = new Dictionary<string, object>();

            foreach (var firstMacroPart in InternalMacroManager.FirstPartsOfMacros)
            {
                if (firstMacroPart.PartName.Equals(dataObject.Type.Name))
                {
                    foreach (var attributePart in firstMacroPart.MacroPartByPartName.Values)
                    {
                        if (attributePart.Type == MacroManager.PartTypes.Parent)
                        {
                            result.AddRange(await CollectAttributeValues_Parent(dataObject, attributePart, token));
                        }
                        else if (attributePart.Type == MacroManager.PartTypes.Relation)
                        {
                            result.AddRange(await CollectAttributeValues_Relation(dataObject, attributePart, token));
                        }
                        else
                        {
                            result.AddRange(await CollectAttributeValues_Standard(dataObject, attributePart, token));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A part is read as a real attribute only when both the object's values and its type's
        /// definitions contain the part name. ElementBook attributes expand into one entry per
        /// sub-part, and other types are converted to a single value.
        /// </summary>
        private async Task<Dictionary<string, object>> CollectAttributeValues_Standard(IDataObject dataObject, MacroManager.IMacroPart attributePart, CancellationToken token)
        {
            var result = new Dictionary<string, object>();
            var attrByName = RegisterTypeAttributes(dataObject.Type);

            if (dataObject.Attributes.TryGetValue(attributePart.PartName, out var attributeValue) &&
                attrByName.TryGetValue(attributePart.PartName, out var attribute))
            {
                if (attribute.Type != AttributeType.ElementBook)
                {
                    attributeValue = await Convert(attributeValue, attribute.Type);
                    result.Add(attributePart.GetMacro(), attributeValue);
                }
                else
                {
                    result.AddRange(await CollectAttribute_ElementBook(attributeValue, attributePart, token));
                }
            }
            else
            {
                // Reached when the name is not a real attribute. Reserved names such as "id" or
                // "display" are computed. Any other name adds no entry at all.
                if (_reservedAttributes.TryGetValue(attributePart.PartName, out var func))
                {
                    result.Add(attributePart.GetMacro(), func.Invoke(dataObject));
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the object named by ParentId and evaluates every child part against it. A Parent
        /// part nested under another Parent therefore climbs one more level.
        /// </summary>
        private async Task<Dictionary<string, object>> CollectAttributeValues_Parent(IDataObject dataObject, MacroManager.IMacroPart parentPart, CancellationToken token)
        {
            var result = new Dictionary<string, object>();
            var loader = new DataObjectLoader(_repository);
            var parentObjects = await loader.Load(dataObject.ParentId);
            // Only the first loaded object is used.
            var parentObject = parentObjects.First();

            foreach (var attributePart in parentPart.MacroPartByPartName.Values)
            {
                if (attributePart.Type == MacroManager.PartTypes.Parent)
                {
                    result.AddRange(await CollectAttributeValues_Parent(parentObject, attributePart, token));
                }
                else if (attributePart.Type == MacroManager.PartTypes.Relation)
                {
                    result.AddRange(await CollectAttributeValues_Relation(parentObject, attributePart, token));
                }
                else
                {
                    result.AddRange(await CollectAttributeValues_Standard(parentObject, attributePart, token));
                }
            }

            return result;
        }

        /// <summary>
        /// Each type part under the link filters the object's relation targets down to those whose
        /// type name matches. Every further part is then evaluated on each target, and the results
        /// are merged per macro key.
        /// </summary>
        private async Task<Dictionary<string, object>> CollectAttributeValues_Relation(IDataObject dataObject, MacroManager.IMacroPart linkPart, CancellationToken token)
        {
            var result = new Dictionary<string, object>();

            foreach (var typePart in linkPart.MacroPartByPartName.Values)
            {
                var loader = new DataObjectLoader(_repository);
                // Objects are loaded per type part because the filter depends on that part's type
                // name.
                var relationObjects = await loader.Load(dataObject.Relations.Select(rs => rs.TargetId), element => typePart.PartName.Equals(element.Type.Name));

                foreach (var nextPart in typePart.MacroPartByPartName.Values)
                {
                    Dictionary<string, object> nextRelationData = new Dictionary<string, object>();

                    foreach (var obj in relationObjects)
                    {
                        if (nextPart.Type == MacroManager.PartTypes.Parent)
                        {
                            nextRelationData = await CollectAttributeValues_Parent(obj, nextPart, token);
                        }
                        else if (nextPart.Type == MacroManager.PartTypes.Relation)
                        {
                            nextRelationData = await CollectAttributeValues_Relation(obj, nextPart, token);
                        }
                        else
                        {
                            nextRelationData = await CollectAttributeValues_Standard(obj, nextPart, token);
                        }

                        // The first value for a key is stored as it is. Later values for that key
                        // either add to an existing UserStateInfo or turn the entry into a
                        // "|"-joined string. For example, values 3 and 7 give "3|7", and a third
                        // value 9 gives "3|7|9", because the stored string is reused through
                        // ToString.
                        foreach (var kvp in nextRelationData)
                        {
                            if (result.TryGetValue(kvp.Key, out var existValue))
                            {
                                var existUserState = existValue as UserStateInfo;
                                if (existUserState != null)
                                {
                                    existUserState.Append((UserStateInfo)kvp.Value);
                                }
                                else
                                {
                                    // Dates are formatted only at merge time. A key with a single
                                    // related value keeps its DateTime.
                                    var existFormatted = existValue is DateTime existValueDateTime
                                        ? existValueDateTime.ToString(DATE_TIME_FORMAT)
                                        : existValue.ToString();

                                    var valueFormatted = kvp.Value is DateTime valueDateTime
                                        ? valueDateTime.ToString(DATE_TIME_FORMAT)
                                        : kvp.Value.ToString();

                                    result[kvp.Key] = existFormatted + VALUE_SEPARATOR + valueFormatted;
                                }
                            }
                            else
                            {
                                result.Add(kvp.Key, kvp.Value);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The first call for a type name builds a name-to-attribute map, and later calls reuse it
        /// until ClearCache. Lookup is by name only, so two types with the same name share one
        /// entry.
        /// </summary>
        private IReadOnlyDictionary<string, IAttribute> RegisterTypeAttributes(IType type)
        {
            if (InternalRegisteredAttributes.TryGetValue(type.Name, out var attributeByName))
            {
                return attributeByName;
            }
            attributeByName = type.Attributes.ToDictionary(ks => ks.Name);
            InternalRegisteredAttributes.Add(type.Name, attributeByName);
            return attributeByName;
        }

        /// <summary>
        /// Goes to the repository only if at least one id is missing from the cache. It then loads
        /// the whole list and inserts just the ids not yet present, which avoids duplicate-key
        /// errors.
        /// </summary>
        private async Task AddMissingDataObjects(Guid[] rbiGuids)
        {
            var contains = rbiGuids.All(g => _dataObjectByGuid.ContainsKey(g));
            if (!contains)
            {
                var loader = new DataObjectLoader(_repository);
                var rbiObjects = await loader.Load(rbiGuids);
                foreach (var obj in rbiObjects)
                {
                    if (!_dataObjectByGuid.ContainsKey(obj.Id))
                        _dataObjectByGuid.Add(obj.Id, obj);
                }
            }
        }

        private async Task<object> Convert(object attributeValue, AttributeType attributeType)
        {
            if (attributeType == AttributeType.ElementBook)
            {
                // Element-book values arrive as string arrays of Guids. The output keeps their
                // order, and repeated ids appear repeatedly.
                var rbiGuids = ((string[])attributeValue).Select(Guid.Parse).ToArray();
                await AddMissingDataObjects(rbiGuids);

                var value = new StringBuilder();
                foreach (var rbi in rbiGuids)
                {
                    if (value.Length > 0)
                    {
                        value.Append(VALUE_SEPARATOR);
                    }
                    var rbiObj = _dataObjectByGuid[rbi];
                    value.Append(rbiObj.DisplayName);
                }
                return value.ToString();
            }

            if (attributeType == AttributeType.UserState)
            {
                // Lazy creation happens once. Later calls reuse the stored manager.
                if (_userStateManager == null && _createUserStateManagerAsNeeded)
                {
                    _userStateManager = new UserStateManager(_repository);
                }

                // An id that the manager does not know yields an empty UserStateInfo, whose
                // ToString returns an empty string.
                if (_userStateManager.TryGetValueById((Guid)attributeValue, out var userState))
                {
                    return new UserStateInfo(userState);
                }
                else
                {
                    return new UserStateInfo();
                }
            }

            if (attributeType == AttributeType.OrgUnit)
            {
                var value = new StringBuilder();
                // OrgUnit values arrive as int arrays of unit ids. Each unit's person and the
                // unit's title are shown as "Name (Title)", joined by "|".
                foreach (var id in (int[])attributeValue)
                {
                    if (value.Length > 0)
                    {
                        value.Append(VALUE_SEPARATOR);
                    }
                    var orgUnit = _repository.GetOrganisationUnit(id);
                    var person = _repository.GetPerson(orgUnit.Person());

                    value.Append(person.DisplayName).Append(" (")
                        .Append(orgUnit.Title).Append(')');
                }
                return value.ToString();
            }

            // All other attribute types pass through unchanged.
            return attributeValue;
        }

        /// <summary>
        /// For each sub-part, the matching value is read from every referenced element-book object
        /// and combined by EBValueBuilder into one entry under the sub-part's macro. Attribute
        /// definitions come from the first referenced object's type and are used for all of them.
        /// With no references, each sub-part still gets an entry holding an empty string.
        /// </summary>
        private async Task<IReadOnlyDictionary<string, object>> CollectAttribute_ElementBook(object attributeValue, MacroManager.IMacroPart secondPart, CancellationToken token)
        {
            var rbiGuids = ((string[])attributeValue).Select(Guid.Parse).ToArray();
            await AddMissingDataObjects(rbiGuids);

            var result = new Dictionary<string, object>();

            var attributeByName = rbiGuids.Length == 0 ? null : RegisterTypeAttributes(_dataObjectByGuid[rbiGuids.First()].Type);

            foreach (var attribute in secondPart.MacroPartByPartName.Values)
            {
                // Cancellation is checked before each sub-part and after each referenced object.
                token.ThrowIfCancellationRequested();

                var value = new EBValueBuilder();

                foreach (var rbiGuid in rbiGuids)
                {
                    var rbiObj = _dataObjectByGuid[rbiGuid];

                    if (rbiObj.Attributes.TryGetValue(attribute.PartName, out attributeValue))
                    {
                        attributeValue = await Convert(attributeValue, attributeByName[attribute.PartName].Type);
                        value.Append(attributeValue);
                    }
                    else
                    {
                        // Objects that lack the attribute fall back to reserved names. If neither
                        // matches, the object contributes nothing to this cell.
                        if (_reservedAttributes.TryGetValue(attribute.PartName, out var func))
                        {
                            value.Append(func.Invoke(rbiObj));
                        }
                    }

                    token.ThrowIfCancellationRequested();
                }

                result.Add(attribute.GetMacro(), value.GetValue());
            }
            return result;
        }

        /// <summary>
        /// Pseudo-attributes computed from the object itself. They are consulted only when a part
        /// name is not a real attribute. Ids are returned as strings, while "created" is passed
        /// through as the object's own value.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, Func<IDataObject, object>> _reservedAttributes = new Dictionary<string, Func<IDataObject, object>>
        {
            { "id", dataObj => dataObj.Id.ToString() },
            { "parent_id", dataObj => dataObj.ParentId.ToString() },
            { "created", dataObj => dataObj.Created },
            { "creator", dataObj => dataObj.Creator.DisplayName },
            { "display", dataObj => dataObj.DisplayName }
        };

        #region EBValueBuilder

        /// <summary>
        /// Combines the values of several objects into one. A single value keeps its original type.
        /// A second value switches to a "|"-joined string with dates formatted. For example,
        /// appending 5 gives 5, then 7 gives "5|7", then 9 gives "5|7|9". User states are collected
        /// separately.
        /// </summary>
        private class EBValueBuilder
        {
            private readonly UserStateInfo _userStateValue = new UserStateInfo();
            private readonly StringBuilder _stringValue = new StringBuilder();
            private object _objectValue;

            public void Append(object value)
            {
                if (value is UserStateInfo userStateValue)
                {
                    _userStateValue.Append(userStateValue);
                }
                else if (_objectValue != null)
                {
                    var existFormatted = _objectValue is DateTime existDateTimeValue
                        ? existDateTimeValue.ToString(DATE_TIME_FORMAT)
                        : _objectValue.ToString();

                    var valueFormatted = value is DateTime dateTimeValue
                        ? dateTimeValue.ToString(DATE_TIME_FORMAT)
                        : value.ToString();

                    _stringValue.Append(existFormatted).Append(VALUE_SEPARATOR).Append(valueFormatted);
                    // Clearing the stored object hands over to string mode, so later appends take
                    // the branch that checks the string length.
                    _objectValue = null;
                }
                else if (_stringValue.Length > 0)
                {
                    _stringValue.Append(VALUE_SEPARATOR)
                        .Append(value is DateTime dateTimeValue
                        ? dateTimeValue.ToString(DATE_TIME_FORMAT)
                        : value.ToString());
                }
                else
                {
                    _objectValue = value;
                }
            }

            public object GetValue()
            {
                // If any user state was appended, the user states are returned and all other
                // appended values are dropped.
                if (_userStateValue.Objects.Count > 0)
                {
                    return _userStateValue;
                }

                return _objectValue ?? _stringValue.ToString();
            }

            public override string ToString()
            {
                return GetValue().ToString();
            }
        }

        /// <summary>
        /// An ordered list of user states gathered from one or many objects. ToString shows their
        /// titles joined by "|", and GetStringNames gives the names instead.
        /// </summary>
        public class UserStateInfo
        {
            private readonly List<IUserState> _objects;

            public IReadOnlyList<IUserState> Objects => _objects;

            public UserStateInfo()
            {
                _objects = new List<IUserState>();
            }

            public UserStateInfo(IUserState userState)
            {
                _objects = new List<IUserState> { userState };
            }

            public string GetStringNames()
            {
                return string.Join(VALUE_SEPARATOR, _objects.Select(s => s.Name));
            }

            public string GetStringTitles()
            {
                return string.Join(VALUE_SEPARATOR, _objects.Select(s => s.Title));
            }

            /// <summary>
            /// Copies the other instance's states to the end of this list and leaves the other
            /// unchanged.
            /// </summary>
            public void Append(UserStateInfo userStateInfo)
            {
                _objects.AddRange(userStateInfo._objects);
            }

            public override string ToString()
            {
                return GetStringTitles();
            }
        }

        #endregion
    }
}
