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
            // The wrapper is named after this type, or after the member that holds it.
            string wrapperName = reader.LocalName;
            // An empty dictionary may be written as a self-closing wrapper.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            do
            {
                reader.Read();
                // Skips the whitespace that indents the items, which some readers report.
                reader.MoveToContent();

                if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.LocalName == wrapperName || reader.EOF) //loop termination when the end element </SerializableStringDictionary> has been reached or the end of the document it had ended up (shouldn't end up there)
                {
                    // The wrapper's end tag is consumed, so the caller reads on from the next node.
                    reader.Read();
                    return;
                }
                if (!(reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "Item"))
                    throw new System.FormatException();
                string key = reader["Key"];
                if (key == null)
                    throw new System.FormatException();
                // An empty item, <Item Key="a"/> or <Item Key="a"></Item>, holds the empty string
                // and leaves the reader on itself or its end tag. A repeated key keeps the last value.
                string value = reader.ReadString();
                this[key] = value;

                //next property or end can happen here
            }
            while (reader.NodeType == System.Xml.XmlNodeType.EndElement || reader.IsEmptyElement);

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
