/*
 * Parses the top-level configuration XML, keeping the raw text and passing its ElementBook child,
 * if present, to ElementBookXml.Parse. Other children are ignored.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Valvofen.Client.Base.Models.Xml
{
    public class ConfigurationXml
    {
        public String OriginalXml { get; }
        public ElementBookXml ElementBook { get; set; }

        private ConfigurationXml(String originalXml)
        {
            OriginalXml = originalXml;
        }

        public static ConfigurationXml Deserialize(String xml)
        {
            if (String.IsNullOrWhiteSpace(xml))
            {
                throw new ArgumentNullException(nameof(xml));
            }

            var config = new ConfigurationXml(xml);
            // Children are keyed by local name, so two children with the same name make
            // ToDictionary throw.
            var rootElements = XElement.Parse(xml).Elements().ToDictionary(k => k.Name.LocalName);

            if (rootElements.TryGetValue("ElementBook", out var xElementBook))
            {
                config.ElementBook = ElementBookXml.Parse(xElementBook);
            }

            return config;
        }
    }
}
