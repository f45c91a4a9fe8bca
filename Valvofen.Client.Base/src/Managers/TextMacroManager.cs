/*
 * Fills text templates in which macros appear in braces, such as {$Doc.Name}. Macros are
 * registered from template text or as custom macros with fixed values. Attribute values of an
 * object are gathered through the base export manager, and Build replaces each registered macro,
 * in registration order, with its value. ClearMacroValues keeps the registered macros, while Reset
 * also clears them together with caches and attribute tables.
 */
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.Extensions;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Valvofen.Client.Base.Managers
{
    public class TextMacroManager : ExportManager
    {
        private const char MACRO_START = '{';
        private const char MACRO_END = '}';
        /// <summary>
        /// Keyed by macro text without braces; Build looks each registered macro up by that same
        /// text.
        /// </summary>
        private readonly Dictionary<string, object> _valueByMacro;

        public TextMacroManager(IObjectsRepository repository, UserStateManager userStateManager) : base(repository, userStateManager)
        {
            _valueByMacro = new Dictionary<string, object>();
        }

        public TextMacroManager(IObjectsRepository repository, bool createUserStateManagerAsNeeded = false) : base(repository, createUserStateManagerAsNeeded)
        {
            _valueByMacro = new Dictionary<string, object>();
        }

        /// <summary>
        /// Извлекает значения атрибутов объекта.
        /// </summary>
        /// <param name="token">Токен отмены.</param>
        public async Task ExtractsValueOfMacrosFromObject(IDataObject dataObject, CancellationToken token = default)
        {
            var newValues = await InternalCollectAttributeValues(dataObject, token);
            _valueByMacro.AddRange(newValues);
        }

        /// <summary>
        /// Example: "Hi {$Doc.Name}!" splits into "Hi " and "$Doc.Name}!", which gives "$Doc.Name".
        /// Fragments that do not start with $ or have no closing brace are skipped, and macros
        /// already registered are not added twice.
        /// </summary>
        public void AddMacrosFromText(string text, CancellationToken cancellationToken = default)
        {
            var macros = text.Split(MACRO_START);
            for (var index = 0; index<macros.Length; ++index)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var macro = macros[index];
                if (macro.Length > 0 && MacroManager.MACRO_IDENTIFIER.Equals(macro[0]))
                {
                    var macroEnd = macro.IndexOf(MACRO_END);
                    if (macroEnd < 0)
                        continue;

                    var macroString = macro.Remove(macroEnd);

                    if (!InternalMacroManager.Contains(macroString))
                        InternalMacroManager.Add(macroString);
                }
            }
        }

        /// <summary>
        /// A later call for the same macro replaces its value; the macro itself is registered only
        /// once.
        /// </summary>
        public void AddCustomMacro(string macro, object value)
        {
            if (!InternalMacroManager.Contains(macro))
                InternalMacroManager.Add(macro);

            _valueByMacro[macro] = value;
        }

        /// <summary>
        /// A registered macro with no value is replaced by an empty string, and a null value also
        /// removes the placeholder, because String.Replace treats a null replacement as empty.
        /// Brace text that is not registered stays unchanged, and null or whitespace input is
        /// returned as is.
        /// </summary>
        public string Build(string text, CancellationToken token = default)
        {
            if (string.IsNullOrWhiteSpace(text))
                return text;

            var result = text;

            foreach (var macroInfo in InternalMacroManager.MacrosInOrder)
            {
                token.ThrowIfCancellationRequested();
                if (!_valueByMacro.TryGetValue(macroInfo.Macro, out var value))
                    value = string.Empty;

                var macro = MACRO_START + macroInfo.Macro + MACRO_END;
                result = result.Replace(macro, value?.ToString());
            }

            return result;
        }

        public void ClearMacroValues()
        {
            _valueByMacro.Clear();
        }

        /// <summary>
        /// Declared with new, so a call through an ExportManager reference runs the base Reset
        /// instead of this one.
        /// </summary>
        public new void Reset()
        {
            _valueByMacro.Clear();
            InternalClearCache();
            InternalMacroManager.Clear();
            InternalRegisteredAttributes.Clear();
        }
    }
}
