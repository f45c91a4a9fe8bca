/*
 * Parses macro strings of the form $Type.part.part into a tree of parts, in which macros with a
 * common prefix share nodes. Every added macro is kept in insertion order, and each one is
 * optionally validated against the repository through MacroValidator. A macro is split on dots.
 * The first part becomes a root keyed by its name, and each later part becomes a child of the
 * previous one, typed as parent, link or a standard name. Macros starting with $$ are stored
 * without parsing or validation, and any string not starting with $ is stored as $$Empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.Exceptions.MarcoValidator;

namespace Valvofen.Client.Base.Managers
{
    /// <summary>
    /// Умеет хранить представления макросов, а также анализировать их корректность.
    /// </summary>
    public class MacroManager
    {
        #region Constants

        /// <summary>
        /// Lookup is case-sensitive, so "ID" or "Display" is not treated as reserved.
        /// </summary>
        private static readonly HashSet<string> _reservedAttrSet =
            new HashSet<string> {RESERVED_ATTR_ID, RESERVED_ATTR_PARENT_ID, RESERVED_ATTR_CREATED, RESERVED_ATTR_CREATOR, RESERVED_ATTR_DISPLAY};

        public const string RESERVED_ATTR_ID = "id";
        public const string RESERVED_ATTR_PARENT_ID = "parent_id";
        public const string RESERVED_ATTR_CREATED = "created";
        public const string RESERVED_ATTR_CREATOR = "creator";
        public const string RESERVED_ATTR_DISPLAY = "display";

        /// <summary>
        /// Символ идентификации макросов. Используется в построителе макросов
        /// в том числе.
        /// </summary>
        public const char MACRO_IDENTIFIER = '$';
        /// <summary>
        /// A macro starting with this prefix is kept as text only: it gets no parts, no context and
        /// no validation.
        /// </summary>
        public const string CUSTOM_MACRO_IDENTIFIER = "$$";
        /// <summary>
        /// Stored in place of any added string that is empty or does not start with $;
        /// MacroInfo.MacroNoValue detects it.
        /// </summary>
        private const string RESERVED_MACRO_NO_VALUE = CUSTOM_MACRO_IDENTIFIER + "Empty";
        private const char MACRO_PART_SEPARATOR = '.';
        /// <summary>
        /// A trailing ! on a part marks it as a primary key; InternalAdd strips it from the stored
        /// name and GetMacro adds it back.
        /// </summary>
        private const char PRIMARY_KEY_POINTER = '!';
        private const string PARENT_PART = "parent";
        private const string RELATION_PART = "link";

        #endregion

        #region Nested types classes and interfaces

        /// <summary>
        /// Root is assigned only to first parts; the other three values are chosen by
        /// DetectPartType for every later part.
        /// </summary>
        public enum PartTypes
        {
            Root,
            Standard,
            Parent,
            Relation
        }

        /// <summary>
        /// Node of the macro tree. Children are keyed by part name, so macros sharing a prefix
        /// share nodes, and each node links back to its parent so its text can be rebuilt.
        /// </summary>
        private class MacroPart : IMacroPart
        {
            private readonly Dictionary<string, IMacroPart> _macroPartByPartName;

            public IReadOnlyDictionary<string, IMacroPart> MacroPartByPartName =>
                _macroPartByPartName;

            public string PartName { get; }

            public bool IsPrimaryKey { get; }

            public Address? Address { get; }

            public PartTypes Type { get; }

            public IMacroPart ParentPart { get; }

            public MacroPart(string partName, Address? address, PartTypes type, bool isPk = false,
                IMacroPart parent = null)
            {
                PartName = partName;
                Address = address;
                Type = type;
                IsPrimaryKey = isPk;
                ParentPart = parent;
                _macroPartByPartName = new Dictionary<string, IMacroPart>();
            }

            /// <summary>
            /// Returns the existing child when the name is already present, so the address and
            /// primary-key flag from the first add are kept. Example: "Code!" yields the name
            /// "Code" with IsPrimaryKey true. A null or whitespace name becomes an empty key.
            /// </summary>
            public MacroPart AddChildrenMacro(string partName, Address? address)
            {
                // Ищем знак первичного ключа
                var isPk = false;
                if (!string.IsNullOrWhiteSpace(partName))
                {
                    isPk = partName[partName.Length - 1].Equals(PRIMARY_KEY_POINTER);
                    if (isPk)
                        partName = partName.Remove(partName.Length - 1);
                }
                else
                {
                    partName = string.Empty;
                }

                if (!_macroPartByPartName.TryGetValue(partName, out var macroPart))
                {
                    macroPart = new MacroPart(partName, address,
                        DetectPartType(partName), isPk, this);
                    _macroPartByPartName.Add(partName, macroPart);
                }

                return (MacroPart) macroPart;
            }

            /// <summary>
            /// Rebuilds the text by walking up to the root. Root Doc gives "$Doc", its child Name
            /// gives "$Doc.Name", and a primary-key child Code gives "$Doc.Code!".
            /// </summary>
            public string GetMacro()
            {
                if (ParentPart is null)
                    return MACRO_IDENTIFIER + PartName;

                return ParentPart.GetMacro()
                       + MACRO_PART_SEPARATOR
                       + (IsPrimaryKey ? $"{PartName}{PRIMARY_KEY_POINTER}" : PartName);
            }
        }

        public struct Address
        {
            public int Row { get; }
            public int Column { get; }

            public Address(int row, int column)
            {
                Row = row;
                Column = column;
            }
        }

        /// <summary>
        /// Equality and hash use only the macro text, so IndexOf and Contains match a MacroInfo
        /// built from a bare string whatever its Context.
        /// </summary>
        public readonly struct MacroInfo : IEquatable<MacroInfo>
        {
            public string Macro { get; }

            public IMacroPart Context { get; }

            public bool MacroNoValue => RESERVED_MACRO_NO_VALUE.Equals(Macro);

            public MacroInfo(string macro, IMacroPart context = null)
            {
                Macro = macro;
                Context = context;
            }

            public bool Equals(MacroInfo other) =>
                Macro.Equals(other.Macro);

            public override bool Equals(object obj) =>
                (obj is MacroInfo info) && Equals(info);

            public override int GetHashCode()
            {
                return (Macro is null)
                    ? 0
                    : Macro.GetHashCode();
            }

            public override string ToString() => Macro;
        }

        public interface IMacroPart
        {
            IReadOnlyDictionary<string, IMacroPart> MacroPartByPartName { get; }
            string PartName { get; }
            bool IsPrimaryKey { get; }
            Address? Address { get; }
            PartTypes Type { get; }
            IMacroPart ParentPart { get; }

            string GetMacro();
        }

        #endregion

        /// <summary>
        /// Built once in the constructor; it receives the shared attribute-table dictionary.
        /// </summary>
        private readonly MacroValidator _validator;
        /// <summary>
        /// Every add appends, so a macro added twice appears twice; GetMacroOrderIndex returns its
        /// first position.
        /// </summary>
        private readonly List<MacroInfo> _macrosInOrder;
        /// <summary>
        /// One root per first part, that is, per type name; GetPartsByContext and
        /// FirstPartsOfMacros read from here.
        /// </summary>
        private readonly Dictionary<string, MacroPart> _firstPartsByType;
        public IReadOnlyList<MacroInfo> MacrosInOrder => _macrosInOrder;
        public IEnumerable<IMacroPart> FirstPartsOfMacros => _firstPartsByType.Values;
        /// <summary>
        /// When false, InternalAdd only builds the tree and order list; set it before adding macros
        /// that should not be checked against the repository.
        /// </summary>
        public bool MacroValidation { get; set; }

        /// <summary>
        /// registeredAttributes goes to the validator, which adds one attribute table per type name
        /// to that same dictionary.
        /// </summary>
        public MacroManager(IObjectsRepository objectsRepository, ref IDictionary<string, IReadOnlyDictionary<string, IAttribute>> registeredAttributes)
        {
            MacroValidation = true;
            _validator = new MacroValidator(objectsRepository, ref registeredAttributes);
            _macrosInOrder = new List<MacroInfo>();
            _firstPartsByType = new Dictionary<string, MacroPart>();
        }

        /// <summary>
        /// Проверяет строку на соответствие макросу.
        /// </summary>
        public static bool IsMacro(string @string) =>
            !string.IsNullOrWhiteSpace(@string) && MACRO_IDENTIFIER.Equals(@string[0]);

        /// <summary>
        /// Проверяет атрибут на принадлежность к атрибутам, различным для всех объектов.
        /// </summary>
        public static bool IsReservedAttribute(string attribute) =>
            _reservedAttrSet.Contains(attribute);

        /// <summary>
        /// Returns -1 for text never added; the index counts duplicates and $$Empty entries as
        /// well.
        /// </summary>
        public int GetMacroOrderIndex(string macro) =>
            _macrosInOrder.IndexOf(new MacroInfo(macro));

        /// <summary>
        /// Добавляет макрос для проверки на <paramref name="macro"/> корректность.
        /// </summary>
        public void Add(string macro) =>
            InternalAdd(macro, null);

        /// <summary>
        /// The address records where the macro was found; a node created by an earlier add keeps
        /// that earlier address.
        /// </summary>
        public void Add(string macro, int row, int column) =>
            InternalAdd(macro, new Address(row,column));

        /// <summary>
        /// Forgets the order list and the tree; attribute tables already added to the shared
        /// dictionary remain.
        /// </summary>
        public void Clear()
        {
            _macrosInOrder.Clear();
            _firstPartsByType.Clear();
        }

        /// <summary>
        /// IsMacro checks only the first character, so "$$x" and a lone "$" count as macros. A
        /// string not starting with $ gives false even though Add would have stored it as $$Empty.
        /// </summary>
        public bool Contains(string macro)
        {
            if (string.IsNullOrEmpty(macro) || !IsMacro(macro))
                return false;

            return _macrosInOrder.Contains(new MacroInfo(macro));
        }

        /// <summary>
        /// The argument is the first part without $, for example "Doc" for "$Doc.Name"; an unknown
        /// type yields a new empty dictionary.
        /// </summary>
        public IReadOnlyDictionary<string, IMacroPart> GetPartsByContext(string type)
        {
            if (!_firstPartsByType.TryGetValue(type, out var macroPart))
                return new Dictionary<string, IMacroPart>();

            return macroPart.MacroPartByPartName;
        }

        /// <summary>
        /// Gives "$Doc.Author" for ordinary attributes; element-book attributes get ".display"
        /// appended, as in "$Doc.Ref.display".
        /// </summary>
        public static string BuildMacro(IType type, IAttribute attribute)
        {
            var builder = new StringBuilder().Append(MACRO_IDENTIFIER)
                .Append(type.Name)
                .Append(MACRO_PART_SEPARATOR)
                .Append(attribute.Name);

            if (attribute.Type != AttributeType.ElementBook)
                return builder.ToString();

            builder.Append(MACRO_PART_SEPARATOR)
                .Append(RESERVED_ATTR_DISPLAY);

            return builder.ToString();
        }

        /// <summary>
        /// Never appends .display, whatever the attribute's type.
        /// </summary>
        public static string BuildMacro(string typeName, string attributeName) =>
            $"{MACRO_IDENTIFIER}{typeName}{MACRO_PART_SEPARATOR}{attributeName}";

        private void InternalAdd(string macro, Address? address)
        {
            if (string.IsNullOrEmpty(macro) || !MACRO_IDENTIFIER.Equals(macro[0]))
                macro = RESERVED_MACRO_NO_VALUE;

            var partsList = new List<MacroPart>();

            if (!macro.StartsWith(CUSTOM_MACRO_IDENTIFIER))
            {
                MacroPart currentMacroPart = null;
                var parts = macro.Split(MACRO_PART_SEPARATOR);
                // Only the first part loses its leading $. For example, "$Doc.parent.Name" yields
                // the parts Doc, parent and Name.
                parts[0] = parts[0].Remove(0, 1);
                for (var index = 0; index < parts.Length; index++)
                {
                    var part = parts[index];
                    // At index 0 an existing root is reused; TryGetValue has already put it into
                    // currentMacroPart in that case.
                    if (index == 0 && !_firstPartsByType.TryGetValue(part, out currentMacroPart))
                    {
                        currentMacroPart = new MacroPart(part, address, PartTypes.Root);
                        _firstPartsByType.Add(part, currentMacroPart);
                    }
                    else if (index>0)
                    {
                        // Each later part hangs under the previous one and is created only if
                        // absent.
                        currentMacroPart = currentMacroPart.AddChildrenMacro(parts[index], address);
                    }

                    partsList.Add(currentMacroPart);
                }

                // Validation runs after the tree is extended. A macro that throws here has already
                // added its parts to the tree but is not added to _macrosInOrder.
                if (MacroValidation)
                    _validator.Validate(macro, partsList);
            }
            // Context is the root part, or null for custom and $$Empty macros.
            var macroInfo = new MacroInfo(macro, partsList.FirstOrDefault());
            _macrosInOrder.Add(macroInfo);
        }

        /// <summary>
        /// The comparison ignores case, so "Parent" and "LINK" are keywords too; every other name
        /// is Standard.
        /// </summary>
        private static PartTypes DetectPartType(string part)
        {
            if (PARENT_PART.Equals(part, StringComparison.InvariantCultureIgnoreCase))
                return PartTypes.Parent;

            if (RELATION_PART.Equals(part, StringComparison.InvariantCultureIgnoreCase))
                return PartTypes.Relation;

            return PartTypes.Standard;
        }
    }
}
