/*
 * Converts Pilot annotation XML to and from AnnotationContainerXml objects, wrapping each
 * container in an AnnotationXml root so that one shared XmlSerializer handles both directions.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Valvofen.Client.CRS.Models.Xml
{
    /// <summary>
    /// Чтение и запись XML замечания Pilot (ArrayOfAnnotationContainer/AnnotationContainer)
    /// </summary>
    public static class XpsAnnotationSerializers
    {
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(AnnotationXml));

        public static IEnumerable<AnnotationContainerXml> Deserialize(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                var annotation = (AnnotationXml)_serializer.Deserialize(reader);
                // The result is always a one-element sequence holding the root's single container,
                // even though the return type allows several.
                return new[] { annotation.AnnotationContainer };
            }
        }

        public static string Serialize(AnnotationContainerXml annotationContainer)
        {
            using (var writer = new StringWriter())
            {
                _serializer.Serialize(writer, new AnnotationXml { AnnotationContainer = annotationContainer });
                return writer.ToString();
            }
        }
    }
}
