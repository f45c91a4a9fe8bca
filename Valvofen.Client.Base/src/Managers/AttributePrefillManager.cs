using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ascon.Pilot.SDK;

namespace Valvofen.Client.Base.Managers
{
    /// <summary>
    /// Builds prefill values for a type's attributes. Service attributes are skipped, and only
    /// numerator, user state and date-time attributes can produce an entry.
    /// </summary>
    public class AttributePrefillManager
    {
        private readonly IObjectsRepository _objectsRepository;
        private readonly IAttributeFormatParser _attributeFormatParser;
        /// <summary>
        /// Maps a state machine id to its start state. The dictionary given to the sharing
        /// constructor is the same object the caller holds, so entries and Reset are seen by every
        /// holder.
        /// </summary>
        private readonly IDictionary<Guid, Guid> _cacheStartUserStates;

        public AttributePrefillManager(IObjectsRepository objectsRepository,
                                       IAttributeFormatParser attributeFormatParser)
        {
            _objectsRepository = objectsRepository;
            _attributeFormatParser = attributeFormatParser;
            _cacheStartUserStates = new Dictionary<Guid, Guid>();
        }

        /// <summary>
        /// The caller's dictionary is stored as given, not copied.
        /// </summary>
        public AttributePrefillManager(IObjectsRepository objectsRepository,
                                       IAttributeFormatParser attributeFormatParser,
                                       ref IDictionary<Guid, Guid> cacheStartUserStates)
        {
            _objectsRepository = objectsRepository;
            _attributeFormatParser = attributeFormatParser;
            _cacheStartUserStates = cacheStartUserStates;
        }

        public void Reset()
        {
            _cacheStartUserStates.Clear();
        }

        public IDictionary<string, ExcelImportValue> GetAttributePrefill(string typeName)
        {
            return GetAttributePrefill(_objectsRepository.GetType(typeName));
        }

        public IDictionary<string, ExcelImportValue> GetAttributePrefill(IType type)
        {
            IDictionary<string, ExcelImportValue> resultValues = new Dictionary<string, ExcelImportValue>();

            foreach (var attribute in type.Attributes)
            {
                if (attribute.IsService)
                    continue;

                AddPrefilledAttribute(resultValues, attribute);
            }

            return resultValues;
        }

        public void AddPrefilledAttributes(IDictionary<string, ExcelImportValue> currentValues, string typeName)
        {
            AddPrefilledAttributes(currentValues, _objectsRepository.GetType(typeName));
        }

        public void AddPrefilledAttributes(IDictionary<string, ExcelImportValue> currentValues, IType type)
        {
            foreach (var attribute in type.Attributes)
            {
                // Keys already present are kept as they are. Skipping them also avoids Add
                // throwing on a duplicate key.
                if (currentValues.ContainsKey(attribute.Name) || attribute.IsService)
                    continue;

                AddPrefilledAttribute(currentValues, attribute);
            }
        }

        private void AddPrefilledAttribute(IDictionary<string, ExcelImportValue> values, IAttribute attribute)
        {
            // Any other attribute type adds no entry.
            switch (attribute.Type)
            {
                case AttributeType.Numerator:
                {
                    AddPrefilledAttributeNumerator(values, attribute);
                    break;
                }

                case AttributeType.UserState:
                {
                    AddPrefilledAttributeUserState(values, attribute);
                    break;
                }

                case AttributeType.DateTime:
                {
                    AddPrefilledAttributeDateTime(values, attribute);
                    break;
                }
            }
        }

        private void AddPrefilledAttributeNumerator(IDictionary<string, ExcelImportValue> values, IAttribute attribute)
        {
            string numeratorValue;

            if (_attributeFormatParser.TryParseNumeratorDeclaration(attribute.Configuration2(), out var numerators))
            {
                // Only the first declared numerator is used.
                numeratorValue = numerators.First().Configuration;
            }
            else
            {
                numeratorValue = null;
            }

            // A failed parse or a blank configuration adds no entry.
            if (!string.IsNullOrWhiteSpace(numeratorValue))
            {
                values.Add(attribute.Name, new ExcelImportValue(attribute, numeratorValue));
            }
        }

        private void AddPrefilledAttributeUserState(IDictionary<string, ExcelImportValue> values, IAttribute attribute)
        {
            _attributeFormatParser.TryParseUserStateConfiguration(attribute.Configuration2(),
                                                                  out var userStateConfig);

            if (!_cacheStartUserStates.TryGetValue(userStateConfig.StateMachineId, out var startState))
            {
                // The start state is the key of the first entry in StateTransitions. A machine id
                // not returned by the repository throws KeyNotFoundException.
                startState = _objectsRepository.GetUserStateMachines()
                                               .ToDictionary(ks => ks.Id)[userStateConfig.StateMachineId]
                                               .StateTransitions.First()
                                               .Key;

                // Caching lets later attributes on the same machine skip rebuilding the machine
                // lookup.
                _cacheStartUserStates.Add(userStateConfig.StateMachineId, startState);
            }

            values.Add(attribute.Name, new ExcelImportValue(attribute, startState));
        }

        private void AddPrefilledAttributeDateTime(IDictionary<string, ExcelImportValue> values, IAttribute attribute)
        {
            var dateTimeConfiguration = DateTimeConfiguration.Parse(attribute.Configuration2());

            if (dateTimeConfiguration.AutoFill == AttributeAutoFill.OnOpen)
            {
                // Local time, taken when the prefill is built.
                values.Add(attribute.Name, new ExcelImportValue(attribute, DateTime.Now));
            }
        }

        /// <summary>
        /// Reads settings only from attributes of the root element, with names matched
        /// case-insensitively. For example, "AutoFill" and "autofill" both map to AutoFill.
        /// </summary>
        private class DateTimeConfiguration
        {
            /// <summary>
            /// The initializer is needed because OnOpen is the enum's zero value. Without it,
            /// default(AttributeAutoFill) would turn autofill on.
            /// </summary>
            public AttributeAutoFill AutoFill { get; set; } = AttributeAutoFill.Disabled;

            public string DefaultValue { get; set; }

            public string DefaultValueFormat { get; set; }

            public int DefaultDaysCount { get; set; }

            public static DateTimeConfiguration Parse(string configuration)
            {
                var resConf = new DateTimeConfiguration();

                if (string.IsNullOrWhiteSpace(configuration))
                {
                    return resConf;
                }
                
                try
                {
                    // Two attributes whose names differ only in case make ToDictionary throw. The
                    // catch then returns all defaults.
                    var rootElements = XElement.Parse(configuration)
                                               .Attributes()
                                               .ToDictionary(ks => ks.Name.ToString().ToLowerInvariant());

                    if (rootElements.TryGetValue(nameof(AutoFill).ToLowerInvariant(), out var autoFillVal))
                    {
                        resConf.AutoFill = DateTimeConfiguration.Parse(autoFillVal);
                    }

                    if (rootElements.TryGetValue(nameof(DefaultValue).ToLowerInvariant(), out var defaultValVal))
                    {
                        resConf.DefaultValue = defaultValVal.Value;
                    }

                    if (rootElements.TryGetValue(nameof(DefaultValueFormat).ToLowerInvariant(),
                                                 out var defaultValFormatVal))
                    {
                        resConf.DefaultValueFormat = defaultValFormatVal.Value;
                    }

                    // A non-integer value leaves DefaultDaysCount at 0.
                    if (rootElements.TryGetValue(nameof(DefaultDaysCount).ToLowerInvariant(),
                                                 out var defaultDaysCountVal) &&
                        Int32.TryParse(defaultDaysCountVal.Value, out var daysCountVal))
                    {
                        resConf.DefaultDaysCount = daysCountVal;
                    }
                }
                catch
                {
                    // ignored
                }

                return resConf;
            }
            
            /// <summary>
            /// Matching ignores case, and an unknown name gives Disabled. A numeric string also
            /// parses, so "0" gives OnOpen.
            /// </summary>
            private static AttributeAutoFill Parse(XAttribute attribute)
            {
                if (attribute == null)
                {
                    return AttributeAutoFill.Disabled;
                }

                try
                {
                    return (AttributeAutoFill) Enum.Parse(typeof(AttributeAutoFill), attribute.Value, true);
                }
                catch
                {
                    // ignored
                }

                return AttributeAutoFill.Disabled;
            }
        }

        private enum AttributeAutoFill
        {
            OnOpen,
            OnFocus,
            Disabled
        }
    }

    /// <summary>
    /// The default instance has a null Attribute and a null Value.
    /// </summary>
    public struct ExcelImportValue
    {
        public ExcelImportValue(object value) : this(null, value)
        {
        }

        public ExcelImportValue(IAttribute attribute, object value)
        {
            Attribute = attribute;
            Value = value;
        }

        /// <summary>
        /// A string converts to a value with a null Attribute.
        /// </summary>
        public static implicit operator ExcelImportValue(string value)
        {
            return new ExcelImportValue(value);
        }

        public IAttribute Attribute { get; }
        public object Value { get; }
    }
}
