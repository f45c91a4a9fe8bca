/*
 * Reads an attribute description from XML. The optional Kind, IsEditable and DefaultItemIndex
 * attributes come from the root element, and the text of each child Item element goes into the
 * item list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Valvofen.Client.Base.Models.Xml
{
    public class AttrXml
    {
        public String OriginalXml { get; }
        public String Kind { get; set; }
        public Boolean IsEditable { get; set; }
        public Int32 DefaultItemIndex { get; set; }
        public IReadOnlyList<String> Items { get; set; }

        private AttrXml(String originalXml)
        {
            OriginalXml = originalXml;
        }

        public static AttrXml Deserialize(String xml)
        {
            if (String.IsNullOrWhiteSpace(xml))
            {
                throw new ArgumentNullException(nameof(xml));
            }

            var attrXml = new AttrXml(xml);

            var rootElement = XElement.Parse(xml);
            var attribute = rootElement.Attribute(XName.Get(nameof(Kind)));

            if (attribute != null)
            {
                attrXml.Kind = attribute.Value;
            }

            attribute = rootElement.Attribute(XName.Get(nameof(IsEditable)));

            if (attribute != null)
            {
                attrXml.IsEditable = Boolean.Parse(attribute.Value);
            }
            
            attribute = rootElement.Attribute(XName.Get(nameof(DefaultItemIndex)));
            // The XML value is one-based and becomes zero-based here, with -1 meaning no default.
            // Example: DefaultItemIndex="2" gives 1, and "0" or a missing attribute gives -1.
            attrXml.DefaultItemIndex = attribute != null ? Int32.Parse(attribute.Value) - 1 : -1;

            attrXml.Items = rootElement.Elements(XName.Get("Item")).Select(xes => xes.Value).ToList();
            // An index past the end is clamped to the last item, e.g. "5" with three items gives
            // 4, then 2. Negative values and empty item lists are left as they are.
            if (attrXml.DefaultItemIndex >= attrXml.Items.Count && attrXml.Items.Count > 0)
            {
                attrXml.DefaultItemIndex = attrXml.Items.Count - 1;
            }

            return attrXml;
        }
    }
}
