// Заглушка (stand-in) разбора шаблонов маршрутов Pilot-ICE. Формат заглушки (не формат Pilot) - XML:
// <Item TypeId="5"><Attribute Name="title">Процесс</Attribute><Attribute Name="executor" Type="int[]">1</Attribute>
// <Attachment>guid</Attachment><Item TypeId="6">...</Item></Item>; Type: int[] (через запятую), Guid, DateTime, иначе строка.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Ascon.Pilot.SDK;

namespace PilotHost
{
    public class TaskTemplateItem : ITaskTemplateItem
    {
        public int TypeId { get; set; }
        public IDictionary<string, object> Attributes { get; set; }
        public IEnumerable<ITaskTemplateItem> Children { get; set; }
        public IEnumerable<Guid> Attachments { get; set; }
    }

    public class TaskTemplateParser : ITaskTemplateParser
    {
        public ITaskTemplateItem Parse(string value) => Read(XElement.Parse(value));

        private static TaskTemplateItem Read(XElement element) => new TaskTemplateItem
        {
            TypeId = (int)element.Attribute("TypeId"),
            Attributes = element.Elements("Attribute").ToDictionary(a => (string)a.Attribute("Name"), Value),
            Children = element.Elements("Item").Select(Read).ToList(),
            Attachments = element.Elements("Attachment").Select(a => Guid.Parse(a.Value)).ToList()
        };

        private static object Value(XElement attribute)
        {
            switch ((string)attribute.Attribute("Type"))
            {
                case "int[]": return attribute.Value.Split(',').Select(int.Parse).ToArray();
                case "Guid": return Guid.Parse(attribute.Value);
                case "DateTime": return DateTime.Parse(attribute.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                default: return attribute.Value;
            }
        }
    }
}
