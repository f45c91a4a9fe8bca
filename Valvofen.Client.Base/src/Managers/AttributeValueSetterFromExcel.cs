/*
 * Writes imported spreadsheet values onto an object being built, one key at a time in the order
 * given. Before writing, it checks state transitions and syncs element-book links. Values whose
 * key is a reserved attribute name, or which have no resolved attribute, are skipped. A user-state
 * change is allowed only when the transition manager offers a transition into the new state. When
 * the object has no state yet, the start state of the attribute's state machine is looked up once
 * and cached by machine id. Element-book values configured to create links get a link for each
 * newly listed element, and links to elements dropped from the list are removed.
 */
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.Extensions;
using Valvofen.Client.Base.Models.Xml;
using Valvofen.Client.Base.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Valvofen.Client.Base.Managers
{
    public class AttributeValueSetterFromExcel
    {
        private readonly IObjectsRepository _objectsRepository;
        private readonly IAttributeFormatParser _attributeFormatParser;
        private readonly ITransitionManager _transitionManager;
        private readonly AttributePrefillManager _attributePrefillManager;
        private readonly IPerson _currentPerson;
        /// <summary>
        /// Start state per state-machine id, filled lazily by GetStartUserState; the same
        /// dictionary instance is passed by reference to the prefill manager.
        /// </summary>
        private readonly IDictionary<Guid, Guid> _cacheStartUserStates;

        public bool UseTransitionManager { get; set; }

        public bool UseCreateLink { get; set; }
        
        public AttributeValueSetterFromExcel(IObjectsRepository objectsRepository, IAttributeFormatParser attributeFormatParser, ITransitionManager transitionManager)
        {
            _objectsRepository = objectsRepository;
            _attributeFormatParser = attributeFormatParser;
            _transitionManager = transitionManager;
            // The current person is read once at construction and reused for every transition
            // check made by this instance.
            _currentPerson = _objectsRepository.GetCurrentPerson();
            _cacheStartUserStates = new Dictionary<Guid, Guid>();

            _attributePrefillManager = new AttributePrefillManager(_objectsRepository, _attributeFormatParser,
                ref _cacheStartUserStates);

            // Both behaviours are on by default; callers switch them off through the properties
            // before calling UpdateObjectAttributes.
            UseCreateLink = true;
            UseTransitionManager = true;
        }

        /// <summary>
        /// Updates DataObject's attributes via multiple receipt in a given order.
        /// </summary>
        public void UpdateObjectAttributes(IObjectModifier objectModifier, IObjectBuilder objectBuilder, IEnumerable<KeyValuePair<string, ExcelImportValue>> values, CancellationToken token)
        {
            foreach (var value in values)
            {
                token.ThrowIfCancellationRequested();

                var isReservedAttribute = MacroManager.IsReservedAttribute(value.Key);
                // Reserved names such as id, created or creator are never written here, even when
                // the spreadsheet carries a value for them.
                if (value.Value.Attribute is null || isReservedAttribute) continue;

                var attribute = value.Value.Attribute;
                if (UseTransitionManager && attribute.Type == AttributeType.UserState)
                {
                    // With no current value, the object is treated as being in the start state of
                    // the attribute's state machine.
                    if (!objectBuilder.DataObject.Attributes.TryGetValue(value.Key, out var state))
                        state = GetStartUserState(attribute.Configuration2());

                    // Both casts require Guid values, both for the stored state and for the
                    // imported one; any other value type throws InvalidCastException.
                    var previousStateId = (Guid)state;
                    var currentStateId = (Guid)value.Value.Value;
                    // Keeping the same state is always allowed. Otherwise the new state must be
                    // the StateTo of some transition available to the current person from the
                    // object's present attributes, or the whole call stops with an exception
                    // naming the attribute.
                    if (!previousStateId.Equals(currentStateId) && !_transitionManager.GetAvailableTransitions(attribute, objectBuilder.DataObject.Attributes, _currentPerson).Any(a =>
                    {
                        return a.StateTo.Equals(currentStateId);
                    }))
                        throw new Exception(string.Format(Resources.Exception_ImpossibleStateTransition, attribute.Name));
                }

                // Links are synced only when the element-book configuration parses and its
                // description asks for CreateLink; otherwise the value is just written below.
                if (UseCreateLink && attribute.Type == AttributeType.ElementBook && _attributeFormatParser.TryParseElementBookConfiguration(attribute.Configuration2(), out var dstXmlConf) && !(dstXmlConf.Description is null) && dstXmlConf.Description.CreateLink)
                {
                    // The old value must be a string array of Guid texts; it becomes the set of
                    // elements already linked, or stays empty when the attribute is unset.
                    ISet<Guid> existLinksId = new HashSet<Guid>();

                    if (objectBuilder.DataObject.Attributes.TryGetValue(value.Key, out var oldElementsIdObject))
                        existLinksId = ((string[])oldElementsIdObject).Select(Guid.Parse).ToHashSet();

                    var elementsIdToStrings = (string[])value.Value.Value;
                    var elementsId = elementsIdToStrings.Select(Guid.Parse);

                    // Example: old value [A, B] and new value [B, C]. B is found and removed from
                    // the set, so its link is kept. C gets a new link. A stays in the set and is
                    // unlinked below.
                    foreach (var elementId in elementsId)
                    {
                        token.ThrowIfCancellationRequested();

                        if (existLinksId.Contains(elementId))
                        {
                            existLinksId.Remove(elementId);
                        }
                        else
                        {
                            // Both halves of the link share one new id: one half targets the
                            // object itself and the other targets the element.
                            var guid = Guid.NewGuid();
                            var relationFromDataObject = new Relation
                            {
                                Id = guid,
                                TargetId = objectBuilder.DataObject.Id,
                                Type = ObjectRelationType.Plain
                            };

                            var relationToElements = new Relation
                            {
                                Id = guid,
                                TargetId = elementId,
                                Type = ObjectRelationType.Plain
                            };

                            objectModifier.CreateLink(relationFromDataObject, relationToElements);
                        }
                    }

                    // Whatever remains in the set was listed before but not now, so every relation
                    // of the object that targets one of those ids is removed.
                    if (existLinksId.Count > 0)
                    {
                        foreach (var relation in objectBuilder.DataObject.Relations)
                        {
                            token.ThrowIfCancellationRequested();

                            if (existLinksId.Contains(relation.TargetId))
                            {
                                objectModifier.RemoveLink(objectBuilder.DataObject, relation);
                            }
                        }
                    }
                }

                // A failed transition check throws before this point; in every other case the
                // value is written, whether or not link syncing ran.
                objectBuilder.SetAttributeAsObject(value.Key, value.Value.Value);
            }
        }

        /// <summary>
        /// Reads the state-machine id from the attribute configuration. It then takes the key of
        /// the machine's first state transition and looks that key up among all user states. The
        /// repository's machines and states are listed only on a cache miss, and the result is
        /// cached per machine.
        /// </summary>
        private Guid GetStartUserState(string conf)
        {
            _attributeFormatParser.TryParseUserStateConfiguration(conf, out var xmlConf);
            if (_cacheStartUserStates.TryGetValue(xmlConf.StateMachineId, out var relatedStartState))
                return relatedStartState;

            var startTransition = _objectsRepository.GetUserStateMachines().ToDictionary(ks => ks.Id)[xmlConf.StateMachineId]
                .StateTransitions.First().Key;

            relatedStartState = _objectsRepository.GetUserStates().ToDictionary(ks => ks.Id)[startTransition].Id;
            _cacheStartUserStates.Add(xmlConf.StateMachineId, relatedStartState);

            return relatedStartState;
        }

        /// <summary>
        /// Adds attributes with the values prefilled in configuration.
        /// </summary>
        public void AddPrefilledAttributes(IDictionary<string, ExcelImportValue> currentValues, string typeName)
        {
            // Both overloads only forward to the prefill manager, which was constructed with the
            // same start-state cache.
            _attributePrefillManager.AddPrefilledAttributes(currentValues, typeName);
        }

        /// <summary>
        /// Adds attributes with the values prefilled in configuration.
        /// </summary>
        public void AddPrefilledAttributes(IDictionary<string, ExcelImportValue> currentValues, IType type)
        {
            _attributePrefillManager.AddPrefilledAttributes(currentValues, type);
        }
    }
}
