/*
 * Checks a parsed macro part by part against the repository and throws an exception carrying a
 * one-based part position at the first problem. The root must name an existing type. A type
 * followed by a standard part must be followed by one of the type's attributes or by a reserved
 * name. Element-book attributes may take one more part, which is resolved against the element type
 * from the attribute's configuration. The keywords parent and link move the walk on to the parts
 * after them. Attribute tables are cached per type name in the dictionary received from
 * MacroManager.
 */
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.Exceptions.MarcoValidator;
using Valvofen.Client.Base.Models.Xml;
using System.Collections.Generic;
using System.Linq;
using static Valvofen.Client.Base.Managers.MacroManager;
using static Valvofen.Client.Base.Managers.MacroManager.PartTypes;

namespace Valvofen.Client.Base.Managers
{
    /// <summary>
    /// Умеет валидировать макросы
    /// </summary>
    internal class MacroValidator
    {
        private readonly IObjectsRepository _objectsRepository;
        /// <summary>
        /// This is the same dictionary object the caller passed in, so entries added here are
        /// visible to every holder of it.
        /// </summary>
        private readonly IDictionary<string, IReadOnlyDictionary<string, IAttribute>> _registeredAttributes;

        public MacroValidator(IObjectsRepository objectsRepository, ref IDictionary<string, IReadOnlyDictionary<string, IAttribute>> registeredAttributes)
        {
            _objectsRepository = objectsRepository;
            _registeredAttributes = registeredAttributes;
        }

        /// <summary>
        /// The loop index is also advanced inside the branches, and setting it to partsCount ends
        /// the walk once the rest of the macro has been checked.
        /// </summary>
        public void Validate(in string macro, IReadOnlyList<IMacroPart> sequenceOfParts)
        {
            var partsCount = sequenceOfParts.Count;

            for (var index = 0; index < partsCount; index++)
            {
                var part = sequenceOfParts[index];
                var currentPartType = part.Type;

                if (currentPartType == Root) //  проверка типа
                {
                    // Проверка на наличие типа в базе со стороны контекста
                    if (string.IsNullOrEmpty(_objectsRepository.GetType(part.PartName)?.Name))
                        throw new TypeNotFoundException(macro, index + 1); // части индексируются с единицы
                    // A bare type such as "$Doc" fails here, and the error points at the missing
                    // second part.
                    var nextPart = index + 1 < partsCount ? sequenceOfParts[index + 1] : null;
                    if (nextPart is null)
                        throw new NoAttributeOrKeywordException(macro, index + 2);

                    // проверяем следующую часть, как если бы текущая часть был бы типом
                    if (!nextPart.Type.Equals(PartTypes.Standard))
                        continue;

                    // A root followed by a keyword such as parent moves on to that keyword.
                    // Otherwise the root is checked again below as the type of a type.attribute
                    // pair.
                    currentPartType = PartTypes.Standard;
                }


                // Expects exactly type.attribute, except that an element-book attribute allows
                // type.attribute.elementAttribute. For example, "$Doc.Name" passes, while
                // "$Doc.Name.X" throws unless Name is an element book.
                if (currentPartType.Equals(PartTypes.Standard))
                {
                    // Проверка на наличие типа в базе, прошедшим проверку контекста
                    var type = _objectsRepository.GetType(part.PartName);
                    if (string.IsNullOrEmpty(type?.Name))
                        throw new TypeNotFoundException(macro, index + 1); // части индексируются с единицы

                    index++;
                    var nextPart = (index < partsCount) ? sequenceOfParts[index] : null;//  проверка типа атрибута, если это возможно

                    if (nextPart is null)
                        throw new NoAttributeException(macro, index + 1);

                    // A reserved name such as id must be the last part; it is not looked up on the
                    // type.
                    if (IsReservedAttribute(nextPart.PartName))
                    {
                        if (index + 1 >= partsCount) break;
                        else throw new InvalidNumberOfPartsException(macro, index + 1);
                    }

                    var attributeByName = RegisterTypeAttributes(type);
                    if (!attributeByName.TryGetValue(nextPart.PartName, out var attr))
                        throw new TypeHasNoAttributeException(macro, index + 1, type.Title);

                    // Trace for "$Doc.Ref.Title" with three parts. The index is 1 at Ref, and
                    // index+2 is 3, which is not below 3, so one trailing part is allowed. The
                    // index then moves to 2 and Title is checked on the element type.
                    if (attr.Type == AttributeType.ElementBook)
                    {
                        if (index + 2 < partsCount)
                            throw new InvalidNumberOfPartsException(macro, index + 2);

                        index++;

                        var hasNextPart = (index < partsCount);
                        nextPart = hasNextPart ? sequenceOfParts[index] : null;

                        if (nextPart is null)
                            throw new NoElementBookAttributeException(macro, index + 1);

                        ConfigurationXml elementBookConfig;

                        try
                        {
                            elementBookConfig = ConfigurationXml.Deserialize(attr.Configuration2());
                        }
                        catch (System.Exception)
                        {
                            // Any deserialization failure is reported as a configuration error;
                            // index here equals the one-based position of the attribute.
                            throw new IncorrectAttributeConfigurationException(macro, index);
                        }

                        type = _objectsRepository.GetType(elementBookConfig.ElementBook.ElementsTypes);

                        if (string.IsNullOrEmpty(type?.Name))
                            throw new TypeFromConfigurationNotFoundException(macro, index);

                        // Reserved names such as display end the check without looking up the
                        // element type's attributes.
                        if (IsReservedAttribute(nextPart.PartName))
                            break;

                        if (!RegisterTypeAttributes(type).TryGetValue(nextPart.PartName, out attr))
                            throw new TypeHasNoAttributeException(macro, index + 1, type.Title);
                    }
                    else if (index + 1 < partsCount)
                        throw new InvalidNumberOfPartsException(macro, index + 1);
                    
                    // Nothing after a complete standard pair is left to check, so the walk stops.
                    index = partsCount;
                }
                else if (currentPartType.Equals(Parent))
                {
                    // parent must be followed by another part. A standard part after it ends the
                    // walk and allows at most one more part, as in "$Doc.parent.Type.Name" with
                    // four parts. Any other keyword is handled on the next iteration.
                    var nextPart = index + 1 < partsCount ? sequenceOfParts[index + 1] : null;
                    if (nextPart is null)
                        throw new NoAttributeOrKeywordException(macro, index + 2);

                    if (nextPart.Type.Equals(PartTypes.Standard))
                    {
                        if (index + 3 < partsCount)
                            throw new InvalidNumberOfPartsException(macro, index + 3);

                        index = partsCount;
                    }
                }
                else if (currentPartType.Equals(PartTypes.Relation))
                {
                    // link must be followed by an existing type and then an attribute or keyword.
                    // For "$Doc.link.Task.Name", the next iteration checks Task.Name as a standard
                    // pair.
                    var nextPart = index + 1 < partsCount ? sequenceOfParts[index + 1] : null;
                    if (nextPart is null || !nextPart.Type.Equals(PartTypes.Standard))
                        throw new NoTypeException(macro, index + 2);

                    if (string.IsNullOrEmpty(_objectsRepository.GetType(nextPart.PartName)?.Name))
                        throw new TypeNotFoundException(macro, index + 2);

                    var hasNextPart = (index + 2 < partsCount);
                    nextPart = hasNextPart ? sequenceOfParts[index+2] : null;
                    if (nextPart is null)
                        throw new NoAttributeOrKeywordException(macro, index + 3);

                    // When a keyword follows the type, the type part is skipped so that the
                    // keyword is handled on the next iteration.
                    if (!nextPart.Type.Equals(PartTypes.Standard))
                        index++;
                }

                else throw new ValidationErrorException(macro);
            }
        }

        /// <summary>
        /// Builds the name-to-attribute table once per type name; ToDictionary throws
        /// ArgumentException if a type has two attributes with the same name.
        /// </summary>
        private IReadOnlyDictionary<string, IAttribute> RegisterTypeAttributes(IType type)
        {
            if (_registeredAttributes.TryGetValue(type.Name, out var attributeByName))
                return attributeByName;

            attributeByName = type.Attributes.ToDictionary(ks => ks.Name);
            _registeredAttributes.Add(type.Name, attributeByName);

            return attributeByName;
        }
    }
}
