using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using ClosedXML.Excel;
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.Base.Exceptions.ExcelImport;
using Valvofen.Client.Base.Managers.Interfaces;

namespace Valvofen.Client.Base.Managers
{
    /// <summary>
    /// Manager for importing data from an excel document into the repository
    /// </summary>
    public partial class ExcelImportManager : IExcelImportExportManager
    {
        /// <summary>
        /// Hash set of reserved attributes
        /// </summary>
        private static readonly HashSet<string> _reservedAttributes = new HashSet<string>
        {
            "id",
            "parent_id",
            "display"
        };

        private readonly IObjectsRepository _objectsRepository;
        private readonly ISearchService _searchService;
        /// <summary>
        /// When true, a UserStateManager is created at conversion time if none is present.
        /// </summary>
        private readonly bool _createUserStateManagerAsNeeded;

        /// <summary>
        /// Dictionary for easy access to parameters by type name
        /// </summary>
        private readonly IDictionary<string, IReadOnlyDictionary<string, IAttribute>> _attributesByType;
        /// <summary>
        /// Dictionary of primary keys by type
        /// </summary>
        private readonly IDictionary<string, string> _primaryKeyByType;
        /// <summary>
        /// Dictionary of reference book items by attribute
        /// </summary>
        private readonly IDictionary<string, IReadOnlyDictionary<string, Guid>> _referenceBookByAttr;
        /// <summary>
        /// Dictionary of registered attributes by type
        /// </summary>
        private readonly IDictionary<string, IReadOnlyDictionary<string, IAttribute>> _registeredAttributes;

        private readonly AttributePrefillManager _attributePrefillManager;
        private UserStateManager _userStateManager;

        /// <summary>
        /// Constructor with optional initialization of UserStateManager
        /// </summary>
        /// <param name="objectsRepository"></param>
        /// <param name="searchService"></param>
        /// <param name="attributeFormatParser"></param>
        /// <param name="createUserStateManagerAsNeeded">If true, creates a UserStateManager instance when necessary.</param> 
        public ExcelImportManager(IObjectsRepository objectsRepository, ISearchService searchService, IAttributeFormatParser attributeFormatParser, bool createUserStateManagerAsNeeded = false)
        {
            this._objectsRepository = objectsRepository;
            this._searchService = searchService;
            this._createUserStateManagerAsNeeded = createUserStateManagerAsNeeded;
            this._attributesByType = new Dictionary<string, IReadOnlyDictionary<string, IAttribute>>();
            this._primaryKeyByType = new Dictionary<string, string>();
            this._referenceBookByAttr = new Dictionary<string, IReadOnlyDictionary<string, Guid>>();
            this._registeredAttributes = new Dictionary<string, IReadOnlyDictionary<string, IAttribute>>();

            // Always created here. The other constructor replaces it with the instance passed in,
            // which may be null.
            this._userStateManager = new UserStateManager(this._objectsRepository);
            this._attributePrefillManager = new AttributePrefillManager(this._objectsRepository, attributeFormatParser);
            // MacroManager receives the registered-attributes dictionary by reference, the one
            // GetTypeAttributes fills.
            this.MacroManager = new MacroManager(objectsRepository, ref _registeredAttributes);
        }

        /// <summary>
        /// Main constructor
        /// </summary>
        /// <param name="objectsRepository"></param>
        /// <param name="searchService"></param>
        /// <param name="attributeFormatParser"></param>
        /// <param name="userStateManager"></param>
        public ExcelImportManager(IObjectsRepository objectsRepository, ISearchService searchService, IAttributeFormatParser attributeFormatParser, UserStateManager userStateManager) : this(objectsRepository, searchService, attributeFormatParser, false)
        { _userStateManager = userStateManager; }

        /// <summary>
        /// Manager for working with macros
        /// </summary>
        public MacroManager MacroManager { get; }
        /// <summary>
        /// Add a new macro to the list
        /// </summary>
        /// <param name="macro">Macro</param>
        /// <param name="row">Macro string number</param>
        /// <param name="column">Macro column number</param>
        public void AddMacro(string macro, int row, int column)
        { this.MacroManager.Add(macro, row, column); }
        /// <summary>
        /// Add a new macro to the list
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        public void AddMacro(IXLRow row, int column)
        { this.MacroManager.Add(row.Cell(column).GetString(), row.RowNumber(), column); }
        /// <summary>
        /// Add a new macro to the list
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="row"></param>
        /// <param name="column"></param>
        public void AddMacro(IXLWorksheet worksheet, int row, int column)
        { this.MacroManager.Add(worksheet.Cell(row, column).GetString(), row, column); }
        /// <summary>
        /// Get row macro index
        /// </summary>
        /// <param name="macro">Macro</param>
        /// <returns></returns>
        public int GetMacroOrderIndex(string macro) => this.MacroManager.GetMacroOrderIndex(macro);
        /// <summary>
        /// Clears the list of stored macros
        /// </summary>
        public void ClearMacroList()
        { this.MacroManager.Clear(); }
        /// <summary>
        /// Exists the macro in the list
        /// </summary>
        /// <param name="macro">Macro</param>
        /// <returns></returns>
        public bool ContainsMacro(string macro)
        { return this.MacroManager.Contains(macro); }
        /// <summary>
        /// Clears the cache
        /// </summary>
        public void ClearCache()
        {
            // Registered attributes and the macro list are kept; only ClearAll also drops the
            // macros.
            this._primaryKeyByType.Clear();
            this._attributesByType.Clear();
            this._referenceBookByAttr.Clear();
            this._attributePrefillManager.Reset();
        }
        /// <summary>
        /// Clears the list of stored macros and cache
        /// </summary>
        public void ClearAll()
        {
            this.ClearMacroList();
            this.ClearCache();
        }
        /// <summary>
        /// Checks macros for validity
        /// </summary>
        /// <param name="checkRequiredAttributes">Indicates the need to check the fields of the object for completeness with respect to the required attributes (if there are any)</param>
        /// <returns></returns>
        public void MacrosValidation(bool checkRequiredAttributes = false)
        {
            // Also throws when there are no macros at all, since All is true for an empty
            // sequence.
            if (this.MacroManager.MacrosInOrder.All(x => x.MacroNoValue))
                throw new EmptyListOfMacrosException();

            // Each first macro part names an object type, and its attributes are registered by
            // that name.
            foreach (var part in this.MacroManager.FirstPartsOfMacros)
            {
                //list of required attributes
                var requiredAttributes = this.RegisterTypeAttributes(part.PartName)
                    .Where(w => w.Value.IsObligatory)
                    .ToDictionary(ks => ks.Key, vs => vs.Value);

                var hasPrimaryKey = false;

                foreach (var macro in part.MacroPartByPartName.Values)
                {
                    // Only standard parts count towards required attributes and the primary key.
                    if (macro.Type == MacroManager.PartTypes.Standard)
                    {
                        // the attribute definitely has a value
                        requiredAttributes.Remove(macro.PartName);

                        // The first primary-key macro of a type wins; later ones are ignored.
                        if (macro.IsPrimaryKey && !hasPrimaryKey)
                        {
                            hasPrimaryKey = true;
                            // This entry is what GetPrimaryKeyValue and CreateDocumentDictionary
                            // rely on. It stays until ClearCache.
                            this._primaryKeyByType[part.PartName] = macro.PartName;
                        }

                        // A standard part may have at most one sub-part; more than one throws.
                        if (macro.MacroPartByPartName.Count > 1)
                            throw new TwoMacrosOfLinkedReferenceBookException();
                    }
                }

                // Required attributes are checked only on request, but a missing primary key
                // always throws.
                if (checkRequiredAttributes && requiredAttributes.Count > 0)
                    throw new MissingRequiredAttributesException(part.PartName, requiredAttributes.Values.Select(s => s.Name));

                if (!hasPrimaryKey)
                    throw new PrimaryKeyNotFoundException(part.PartName);
            }
        }
        /// <summary>
        /// Get value by primary key
        /// </summary>
        /// <param name="dataObject"></param>
        /// <returns></returns>
        public object GetPrimaryKeyValue(IDataObject dataObject)
        {
            // Needs MacrosValidation to have recorded a key for this type.
            if (!this._primaryKeyByType.TryGetValue(dataObject.Type.Name, out var primaryKey))
                throw new PrimaryKeyNotFoundException(dataObject.Type.Name);

            //If the primary key is defined, we are interested in only what is going to be in it
            if (dataObject.Attributes.TryGetValue(primaryKey, out var value))
                return value;

            //If the value is not found, this can only happen if the attribute is a reserved attribute, and they will all be registered by default
            if (!IsReservedAttribute(primaryKey))
                throw new PrimaryKeyValueNotFoundInObjException(dataObject.Type.Name, dataObject.DisplayName);

            //Return if the primary key is some reserved attribute
            switch (primaryKey)
            {
                // The only reserved names are id, parent_id and display, so the default branch is
                // display.
                case "id":
                    return dataObject.Id;
                case "parent_id":
                    return dataObject.ParentId;
                default:
                    return dataObject.DisplayName;
            }
        }
        /// <summary>
        /// Get value by primary key from dictionary
        /// </summary>
        /// <param name="type"></param>
        /// <param name="attributesValuesByType"></param>
        /// <returns></returns>
        public object GetPrimaryKeyValue(string type, IDictionary<string, IDictionary<string, ExcelImportValue>> attributesValuesByType)
        {
            if (!this._primaryKeyByType.TryGetValue(type, out var primaryKey))
                throw new PrimaryKeyNotFoundException(type);
            
            // A type missing from the extracted values is reported the same way as a type with no
            // key.
            if (!attributesValuesByType.TryGetValue(type, out var attributesValue))
                throw new PrimaryKeyNotFoundException(type);
            
            if (attributesValue.TryGetValue(primaryKey, out var excelImportValue))
                return excelImportValue.Value;
            
            //Case when primary key is not set and is a numerator
            if (GetTypeAttributes(type).TryGetValue(primaryKey, out var attribute) &&
                attribute.Type == AttributeType.Numerator)
                return null;
            
            throw new PrimaryKeyValueNotFoundInDictException(type);
        }
        /// <summary>
        /// Get type attributes by type name. Performs checks and saves to cache.
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        public IReadOnlyDictionary<string, IAttribute> GetTypeAttributes(string typeName)
        {
            // This cache is shared with MacroManager and is separate from _attributesByType.
            // ClearCache does not empty it.
            if (this._registeredAttributes.TryGetValue(typeName, out var attributes))
                return attributes;

            // Keyed by attribute name; ToDictionary throws ArgumentException if a type has two
            // attributes with the same name.
            attributes = this._objectsRepository.GetType(typeName).Attributes.ToDictionary(ks => ks.Name);
            this._registeredAttributes.Add(typeName, attributes);
            return attributes;
        }
        /// <summary>
        /// Get type attributes by type. Performs checks and saves to cache.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public IReadOnlyDictionary<string, IAttribute> GetTypeAttributes(IType type)
        {
            if (this._registeredAttributes.TryGetValue(type.Name, out var attributes))
                return attributes;

            attributes = type.Attributes.ToDictionary(ks => ks.Name);
            this._registeredAttributes.Add(type.Name, attributes);
            return attributes;
        }
        /// <summary>
        /// Extract data from Excel row
        /// </summary>
        /// <param name="xlRow"></param>
        /// <param name="token"></param>
        /// <param name="disableRequired">Disabling the checking of values in required attributes in the worksheet</param>
        /// <returns></returns>
        public Task<IDictionary<string, IDictionary<string, ExcelImportValue>>> ExtractDataFromExcelRow(IXLRow xlRow, CancellationToken token = default, bool disableRequired = false)
        { return this.ExtractDataFromExcel(address => xlRow.Cell(address.Column), disableRequired, token); }
        /// <summary>
        /// Extract data from Excel worksheet
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="token"></param>
        /// <param name="disableRequired">Disabling the checking of values in required attributes in the worksheet</param>
        /// <returns></returns>
        public Task<IDictionary<string, IDictionary<string, ExcelImportValue>>> ExtractDataFromExcelWorksheet(IXLWorksheet worksheet, CancellationToken token = default, bool disableRequired = false)
        { return this.ExtractDataFromExcel(address => worksheet.Cell(address.Row, address.Column), disableRequired, token); }

        /// <summary>
        /// For each type, reads every macro's cell and converts it by attribute type, giving type
        /// name to attribute name to value. The row variant takes only the macro's column from the
        /// given row; the worksheet variant uses the exact cell.
        /// </summary>
        private async Task<IDictionary<string, IDictionary<string, ExcelImportValue>>> ExtractDataFromExcel(Func<MacroManager.Address, IXLCell> extractCellFunc, bool disableRequired, CancellationToken token)
        {
            var attributesValuesByType = new Dictionary<string, IDictionary<string, ExcelImportValue>>();

            foreach (var part in this.MacroManager.FirstPartsOfMacros)
            {
                token.ThrowIfCancellationRequested();

                var attributeByName = this.RegisterTypeAttributes(part.PartName);
                var attributeValueByName = new Dictionary<string, ExcelImportValue>();

                foreach (var macro in part.MacroPartByPartName)
                {
                    token.ThrowIfCancellationRequested();

                    var findAttributeDef = attributeByName.TryGetValue(macro.Key, out var attribute);

                    var address = macro.Value.Address;

                    // Every macro must have an address; the first one without throws.
                    if (!address.HasValue)
                        throw new MacroAddressNotSetException();

                    var cell = extractCellFunc.Invoke(address.Value);
                    var valStr = cell.GetString();

                    // Blank cells produce no entry, so an absent key means the cell was empty.
                    if (!string.IsNullOrWhiteSpace(valStr))
                    {
                        object val = null;
                        // Reserved keys stay raw strings, except id and parent_id. Those must hold
                        // GUID text, otherwise Guid.Parse throws FormatException.
                        if (IsReservedAttribute(macro.Key))
                        {
                            val = valStr;

                            switch (macro.Key)
                            {
                                case "id":
                                case "parent_id":
                                    val = Guid.Parse(valStr);
                                    break;
                            }
                        }
                        else if (findAttributeDef)
                        {
                            if (attribute.Type == AttributeType.ElementBook)
                            {
                                // The first sub-part of the element-book macro names the reference
                                // book key: display, id or an attribute name.
                                var pk = macro.Value.MacroPartByPartName.Values.First();

                                val = await this.GetReferenceBookItem(attribute, pk, valStr, cell.Address.ColumnNumber, token);
                            }
                            else
                                val = this.ConvertExcelValueToPilotValue(attribute, cell);
                        }

                        // A non-reserved key with no attribute definition gives null and is
                        // dropped. Array attributes are dropped the same way.
                        if (val != null)
                            attributeValueByName.Add(macro.Key, new ExcelImportValue(attribute, val));
                    }
                    // get an exception if a required attribute does not have a value
                    else if (findAttributeDef && attribute.Type != AttributeType.Numerator && attribute.IsObligatory && !disableRequired)
                        throw new RequiredColumnException(address.Value.Column);
                }

                attributesValuesByType.Add(part.PartName, attributeValueByName);
            }

            return attributesValuesByType;
        }
        /// <summary>
        /// Get object type attributes by type name and add attributes to cache
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        private IReadOnlyDictionary<string, IAttribute> RegisterTypeAttributes(string typeName)
        {
            // A separate cache from _registeredAttributes, emptied by ClearCache.
            if (this._attributesByType.TryGetValue(typeName, out var attributes))
                return attributes;

            var type = this._objectsRepository.GetType(typeName);
            attributes = type.Attributes.ToDictionary(ks => ks.Name);

            this._attributesByType.Add(type.Name, attributes);

            return attributes;
        }
        /// <summary>
        /// Get reference book item from cache
        /// </summary>
        /// <param name="attribute"></param>
        /// <param name="refBookPk"></param>
        /// <param name="cellValue"></param>
        /// <param name="column"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        private async Task<object> GetReferenceBookItem(IAttribute attribute, MacroManager.IMacroPart refBookPk, string cellValue, int column, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            // Keyed by the macro's parent part name. Each reference book is loaded once per cache
            // lifetime.
            if (!this._referenceBookByAttr.TryGetValue(refBookPk.ParentPart.PartName, out var refBooks))
            {
                refBooks = await this.GetReferenceBook(attribute, refBookPk.PartName, column, token);
                this._referenceBookByAttr.Add(refBookPk.ParentPart.PartName, refBooks);
            }

            // Cell text must match a key exactly; the comparison is ordinal and case-sensitive.
            if (!refBooks.TryGetValue(cellValue, out var id))
                throw new ReferenceBookItemNotFoundException(attribute.Name, column);

            // Wrapped as a one-element string array, the form AttributeValueSetterFromExcel casts
            // element-book values back to.
            return new[] { id.ToString() };
        }
        /// <summary>
        /// Convert excel value to pilot value by attribute type
        /// </summary>
        /// <param name="attribute"></param>
        /// <param name="xlCell"></param>
        /// <returns></returns>
        private object ConvertExcelValueToPilotValue(IAttribute attribute, IXLCell xlCell)
        {
            // A value that fits no branch ends in ConvertExcelValueToPilotException, which carries
            // the column number.
            switch (attribute.Type)
            {
                case AttributeType.DateTime:
                    if (xlCell.DataType == XLDataType.DateTime)
                        return xlCell.GetDateTime();
                    // A numeric cell is read as an OLE Automation date. For example, 1.5 is 31
                    // December 1899 at noon.
                    if (xlCell.DataType == XLDataType.Number)
                        return DateTime.FromOADate(xlCell.GetDouble());
                    break;
                case AttributeType.Double:
                    if (xlCell.DataType == XLDataType.Number)
                        return xlCell.GetDouble();
                    // Text is parsed with the current culture, so the decimal separator depends on
                    // the machine.
                    if (double.TryParse(xlCell.GetString(), out var doubleVal))
                        return doubleVal;
                    break;
                case AttributeType.Decimal:
                    // Numbers pass through double, so the result has only double precision.
                    if (xlCell.DataType == XLDataType.Number)
                        return (decimal)xlCell.GetDouble();
                    if (decimal.TryParse(xlCell.GetString(), out var decimalVal))
                        return decimalVal;
                    break;
                case AttributeType.Integer:
                    // The cast truncates towards zero: 2.9 becomes 2 and -2.9 becomes -2.
                    if(xlCell.DataType == XLDataType.Number)
                        return (long)xlCell.GetDouble();
                    if (long.TryParse(xlCell.GetString(), out var longVal))
                        return longVal;
                    break;
                case AttributeType.String:
                case AttributeType.Numerator:
                    return xlCell.GetString();
                case AttributeType.UserState:
                    // Created on first need only when the constructor allowed it.
                    if (this._userStateManager == null && this._createUserStateManagerAsNeeded)
                        this._userStateManager = new UserStateManager(this._objectsRepository);
                    if (this._userStateManager == null)
                        throw new NullReferenceException("The state manager was not initialized.");
                    
                    var stateName = xlCell.GetString();
                    var state = this._userStateManager.GetByName(stateName);

                    // A missing state and a state with an empty name both throw
                    // StateNotFoundException.
                    if (string.IsNullOrEmpty(state?.Name))
                        throw new StateNotFoundException(stateName);

                    return state.Id;
                case AttributeType.Array:
                    return null;
            }

            throw new ConvertExcelValueToPilotException(xlCell.Address.ColumnNumber, attribute.Name);
        }

        /// <summary>
        /// Matches only the exact lower-case names id, parent_id and display.
        /// </summary>
        public static bool IsReservedAttribute(string attribute)
            => _reservedAttributes.Contains(attribute);
    }
}
