// Stand-in for the outside JSON decoder Procurios.Public.JSON, with the one member that the client
// calls. The parsing is handed on to the framework's JSON reader (JsonReaderWriterFactory).
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Procurios.Public
{
    public class JSON
    {
        /// <summary>
        /// Decodes JSON text: objects become Hashtable, arrays ArrayList, numbers double, and
        /// strings, true, false and null themselves. Text that is not JSON throws.
        /// </summary>
        public static object JsonDecode(string json)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            using (XmlDictionaryReader reader = JsonReaderWriterFactory.CreateJsonReader(bytes, XmlDictionaryReaderQuotas.Max))
            {
                return Convert(XElement.Load(reader));
            }
        }

        private static object Convert(XElement element)
        {
            switch ((string)element.Attribute("type"))
            {
                case "object":
                    Hashtable table = new Hashtable();
                    foreach (XElement child in element.Elements())
                    {
                        // A key that is no XML name comes as <item item="key">.
                        string key = (string)child.Attribute("item") ?? child.Name.LocalName;
                        table[key] = Convert(child);
                    }
                    return table;
                case "array":
                    ArrayList list = new ArrayList();
                    foreach (XElement child in element.Elements())
                    {
                        list.Add(Convert(child));
                    }
                    return list;
                case "number":
                    return double.Parse(element.Value, CultureInfo.InvariantCulture);
                case "boolean":
                    return element.Value == "true";
                case "null":
                    return null;
                default:
                    return element.Value;
            }
        }
    }
}
