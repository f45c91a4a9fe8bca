/*
 * Describes an element book read from XML attributes and formats a data object's display text
 * through StringFormat, a template in which each {name} stands for the value of that object
 * attribute. Parse fills the properties, GetAttributesFromStringFormat lists the placeholder
 * names, and GetFormattedString substitutes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ascon.Pilot.SDK;

namespace Valvofen.Client.Base.Models.Xml
{
    public class ElementBookXml
    {
        public String OriginalXml { get; }

        public Guid Source { get; set; }
        public String StringFormat { get; set; }
        public String ElementsTypes { get; set; }
        public Boolean AllowMultiSelect { get; set; }

        private ElementBookXml(String originalXml)
        {
            OriginalXml = originalXml;
        }

        public IReadOnlyList<String> GetAttributesFromStringFormat()
        {
            // Each piece after a '{' contributes its text up to the first '}', and pieces with no
            // '}' are dropped. Example: "{Code} - {Name}" splits into "", "Code} - " and "Name}",
            // which yields Code and Name. StringFormat must be non-null here.
            var parts = StringFormat.Split('{');
            var attrs = new List<String>();

            foreach (var part in parts)
            {
                var endIndex = part.IndexOf('}');

                if (endIndex != -1)
                {
                    attrs.Add(part.Substring(0, endIndex));
                }
            }

            return attrs;
        }

        public String GetFormattedString(IDataObject dataObject)
        {
            if (dataObject == null)
            {
                return String.Empty;
            }

            if (String.IsNullOrEmpty(StringFormat))
            {
                return dataObject.DisplayName;
            }
            
            var result = StringFormat;
            int attrStartIndex;

            // Each pass takes the first remaining placeholder and replaces every copy of it, so
            // the loop ends once no '{' is left. Example: "{Code} {Name}" with Code 12 and Name
            // Gate becomes "12 {Name}", then "12 Gate". A missing attribute becomes an empty
            // string.
            while ((attrStartIndex = result.IndexOf('{')) != -1)
            {
                var attrLastIndex = result.IndexOf('}', attrStartIndex);

                if (attrLastIndex != -1)
                {
                    ++attrStartIndex;
                    var attrName = result.Substring(attrStartIndex, attrLastIndex - attrStartIndex);

                    result = result.Replace("{" + attrName + "}",
                                            dataObject.Attributes.TryGetValue(attrName, out var val)
                                                ? val.ToString()
                                                : String.Empty);
                }
                else
                {
                    // A '{' with no closing '}' makes the whole result empty rather than partly
                    // formatted.
                    return String.Empty;
                }
            }

            return result;
        }

        public static ElementBookXml Parse(XElement xElement)
        {
            var elementBook = new ElementBookXml(xElement.ToString());
            var attrs = xElement.Attributes().ToDictionary(k => k.Name.LocalName);

            if (attrs.TryGetValue(nameof(Source), out var xAttrVal))
            {
                // Absent attributes keep their defaults, and Guid.Parse and Boolean.Parse throw on
                // malformed values.
                elementBook.Source = Guid.Parse(xAttrVal.Value);
            }
            if (attrs.TryGetValue(nameof(StringFormat), out xAttrVal))
            {
                elementBook.StringFormat = xAttrVal.Value;
            }
            if (attrs.TryGetValue(nameof(ElementsTypes), out xAttrVal))
            {
                elementBook.ElementsTypes = xAttrVal.Value;
            }
            if (attrs.TryGetValue(nameof(AllowMultiSelect), out xAttrVal))
            {
                elementBook.AllowMultiSelect = Boolean.Parse(xAttrVal.Value);
            }

            return elementBook;
        }
    }
}
