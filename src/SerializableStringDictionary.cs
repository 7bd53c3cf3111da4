using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WallDesigner
{
    /// <summary>
    /// Holds string pairs. ReadXml expects the reader on the wrapper's start tag and reads items
    /// until the matching end tag.
    /// </summary>
    public class SerializableStringDictionary : Dictionary<string, string>, IXmlSerializable
    {
        public XmlSchema GetSchema()
        {
            return null;
        }

        //serialization format:
        /*
        <SerializableStringDictionary>
           <Item Key="Item1">Value1</Item>
           ...
        </SerializableStringDictionary>
        */

        //implement own reader/writer, to be able to read/write any number of properties
        public void ReadXml(System.Xml.XmlReader reader)
        {
            do
            {
                reader.Read();
                // Skips the whitespace that indents the items, which some readers report.
                reader.MoveToContent();

                // The end tag is matched by this type's name, so a subclass would expect its own
                // name.
                if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.LocalName == this.GetType().Name || reader.EOF) //loop termination when the end element </SerializableStringDictionary> has been reached or the end of the document it had ended up (shouldn't end up there)
                    return;
                if (!(reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "Item"))
                    throw new System.FormatException();
                string key = reader["Key"];
                if (key == null)
                    throw new System.FormatException();
                // An item must contain text, so <Item Key="a"/> or an empty item throws
                // FormatException. A repeated key keeps the last value.
                reader.Read();
                if (reader.NodeType != System.Xml.XmlNodeType.Text)
                    throw new System.FormatException();
                string value = reader.Value;
                this[key] = value;
                reader.Read();

                //next property or end can happen here
            }
            while (reader.NodeType == System.Xml.XmlNodeType.EndElement);

            // Reached when a value is not followed by an end tag.
            throw new System.FormatException();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            foreach (KeyValuePair<string, string> kvp in this)
            {
                writer.WriteStartElement("Item");
                writer.WriteAttributeString("Key", kvp.Key);
                writer.WriteValue(kvp.Value);
                writer.WriteEndElement();
            }
        }
    }
}
