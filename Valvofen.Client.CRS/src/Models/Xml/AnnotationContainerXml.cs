/*
 * XML-serializable annotation models: a container carries id, version, page position, kind and a
 * Data string that itself holds nested PencilData XML. Assigning Data keeps the raw text and at
 * once deserializes it into a DataXml, exposed through the non-serialized DataObject. DataXml
 * converts its Color string to a WPF Color only when ColorObject is read.
 */
using Valvofen.Client.Base;
using System;
using System.IO;
using System.Windows.Media;
using System.Xml.Serialization;

namespace Valvofen.Client.CRS.Models.Xml
{
    public class AnnotationContainerXml
    {
        public const string TEXT_NOTE = "TextNote";
        public const string RED_PENCIL = "RedPencil";

        #region Свойства

        public Guid AnnotationId { get; set; }

        public DateTime Version { get; set; }

        public double PositionX { get; set; }

        public double PositionY { get; set; }

        public int PageNumber { get; set; }

        public string Data
        {
            get => _data;
            // The raw text is stored before parsing, so it is kept and written back even if
            // parsing fails.
            set
            {
                _data = value;
                try
                {
                    using (TextReader textReader = new StringReader(_data))
                    {
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(DataXml));
                        DataObject = (DataXml)xmlSerializer.Deserialize(textReader);
                    }
                }
                catch (Exception ex)
                {
                    // Malformed or null Data is only logged, and DataObject then keeps its
                    // previous value, null at first.
                    Logger.Warn(ex.Message, ex);
                }
            }
        }

        string _data;

        /// <summary>
        /// Left out of the XML; the XML serializer rebuilds it by setting Data.
        /// </summary>
        [XmlIgnore]
        public DataXml DataObject { get; private set; }

        public string Kind { get; set; }

        #endregion
    }

    [XmlRoot("ArrayOfAnnotationContainer")]
    public class AnnotationXml
    {
        #region Свойства

        public AnnotationContainerXml AnnotationContainer { get; set; }

        #endregion
    }

    [XmlRoot("PencilData")]
    public class DataXml
    {
        #region Свойства

        public string Geometry { get; set; }

        public string Color { get; set; }

        [XmlIgnore]
        public System.Windows.Media.Color ColorObject
        {
            get
            {
                // Parsed by ColorConverter, for example "#FF0000FF" or a named color; text it
                // cannot read throws.
                if (!String.IsNullOrEmpty(Color))
                    return (System.Windows.Media.Color)ColorConverter.ConvertFromString(Color);
                // A missing or empty Color yields the default Color, with all four channels zero.
                return new System.Windows.Media.Color();
            }
        }

        #endregion
    }
}
