namespace Seagull.Framework.Serialization
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>
    /// A string that keeps every character through XML: a value holding control characters (line
    /// breaks, tabs, STX/ETX...) or only white space is written as UTF-8 Base64 with
    /// Encoding="Base64" on its element; any other value as plain text.
    /// </summary>
    [Serializable]
    public class SerializableString : IXmlSerializable
    {
        private const string EncodingAttribute = "Encoding";
        private const string Base64 = "Base64";

        private string _value;

        public SerializableString()
            : this(string.Empty)
        {
        }

        public SerializableString(string value)
        {
            _value = value;
        }

        public static implicit operator string(SerializableString value)
        {
            return ReferenceEquals(value, null) ? null : value._value;
        }

        public static implicit operator SerializableString(string value)
        {
            return value == null ? null : new SerializableString(value);
        }

        public override string ToString()
        {
            return _value;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the element the reader stands on and leaves the reader after it.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            bool base64 = reader.GetAttribute(EncodingAttribute) == Base64;
            string text = reader.ReadElementContentAsString();
            _value = base64 ? Encoding.UTF8.GetString(Convert.FromBase64String(text)) : text;
        }

        /// <summary>
        /// Writes the value into the element already started by the caller.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            string value = _value ?? string.Empty;
            if (value.Any(c => c < ' ') || (value.Length > 0 && value.Trim().Length == 0))
            {
                writer.WriteAttributeString(EncodingAttribute, Base64);
                writer.WriteString(Convert.ToBase64String(Encoding.UTF8.GetBytes(value)));
            }
            else
            {
                writer.WriteString(value);
            }
        }
    }
}
