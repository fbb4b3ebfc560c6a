using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Seagull.Framework.Collections
{
    /// <summary>
    /// A dynamic object backed by a concurrent dictionary of named values: dict["name"] and
    /// dict.name read and write the same entry. Text can name its values as %name%, which
    /// Substitute replaces. In XML each value is one element, named by VariableTagName, with Name
    /// and Type attributes:
    /// &lt;Variable Name="Count" Type="System.Int32, mscorlib"&gt;5&lt;/Variable&gt;. Values that a
    /// type converter turns into text are written as text, others as their XmlSerializer element.
    /// </summary>
    public class DynamicConcurrentDictionary : DynamicObject, IXmlSerializable
    {
        private static readonly Regex VariablePattern = new Regex("%[^%\r\n]+%");

        private readonly ConcurrentDictionary<string, object> _dictionary = new ConcurrentDictionary<string, object>();

        public DynamicConcurrentDictionary()
            : this("Variable")
        {
        }

        public DynamicConcurrentDictionary(string itemXmlTagName)
        {
            VariableTagName = itemXmlTagName;
        }

        /// <summary>
        /// The element name of each value in the XML form. Reading accepts any element name.
        /// </summary>
        public string VariableTagName { get; set; }

        /// <summary>
        /// The stored values themselves (a ConcurrentDictionary), without the lookups that derived
        /// classes add.
        /// </summary>
        public IDictionary<string, object> Dictionary
        {
            get { return _dictionary; }
        }

        public int Count
        {
            get { return _dictionary.Count; }
        }

        /// <summary>
        /// Reading a missing name gives null.
        /// </summary>
        public virtual object this[string variableName]
        {
            get
            {
                object value;
                return TryGetValue(variableName, out value) ? value : null;
            }
            set { _dictionary[variableName] = value; }
        }

        public virtual bool TryGetValue(string variableName, out object value)
        {
            return _dictionary.TryGetValue(variableName, out value);
        }

        public bool Contains(string variableName)
        {
            return _dictionary.ContainsKey(variableName);
        }

        public bool ContainsKey(string variableName)
        {
            return _dictionary.ContainsKey(variableName);
        }

        /// <summary>
        /// Adds the value, replacing one stored under the same name.
        /// </summary>
        public void Add(string variableName, object value)
        {
            _dictionary[variableName] = value;
        }

        public void Clear()
        {
            _dictionary.Clear();
        }

        /// <summary>
        /// The value as text; a missing or null value gives an empty string.
        /// </summary>
        public string GetStringValue(string variableName)
        {
            return Convert.ToString(this[variableName]);
        }

        /// <summary>
        /// Copies every value of the other dictionary into this one, replacing values of the same
        /// name.
        /// </summary>
        public void MergeFrom(DynamicConcurrentDictionary from)
        {
            foreach (var item in from._dictionary.ToArray())
            {
                _dictionary[item.Key] = item.Value;
            }
        }

        /// <summary>
        /// Copies only the values of the other dictionary that are missing from, or differ from,
        /// the snapshot it started from, so that what another task left unchanged does not
        /// overwrite what was set here meanwhile.
        /// </summary>
        public void MergeFrom(DynamicConcurrentDictionary from, DynamicConcurrentDictionary compareWith)
        {
            foreach (var item in from._dictionary.ToArray())
            {
                object original;
                if (!compareWith._dictionary.TryGetValue(item.Key, out original) || !Equals(original, item.Value))
                {
                    _dictionary[item.Key] = item.Value;
                }
            }
        }

        /// <summary>
        /// True when the text still holds a %name% reference.
        /// </summary>
        public static bool HasUnresolvedVariables(string text)
        {
            return !string.IsNullOrEmpty(text) && VariablePattern.IsMatch(text);
        }

        public virtual string Substitute(string text)
        {
            return Substitute(text, false);
        }

        /// <summary>
        /// Replaces each %name% whose value TryGetValue finds with that value as text; names it
        /// does not find stay as written. With removeSpacesFromNames, a name not found as written
        /// is looked up again without its spaces: %Trigger File Name% finds TriggerFileName.
        /// </summary>
        public string Substitute(string text, bool removeSpacesFromNames)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var result = new StringBuilder(text.Length);
            int position = 0;
            while (position < text.Length)
            {
                int start = text.IndexOf('%', position);
                int end = start < 0 ? -1 : text.IndexOf('%', start + 1);
                if (end < 0)
                {
                    result.Append(text, position, text.Length - position);
                    break;
                }

                result.Append(text, position, start - position);
                string name = text.Substring(start + 1, end - start - 1);
                object value;
                if (name.Length > 0 && (TryGetValue(name, out value) || (removeSpacesFromNames && TryGetValue(name.Replace(" ", ""), out value))))
                {
                    result.Append(Convert.ToString(value));
                    position = end + 1;
                }
                else
                {
                    // The closing % may open the next name, as in "50% of %Total%".
                    result.Append(text, start, end - start);
                    position = end;
                }
            }
            return result.ToString();
        }

        public string ToXML()
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(GetType()).Serialize(writer, this);
                return writer.ToString();
            }
        }

        public static T FromXML<T>(string xml) where T : DynamicConcurrentDictionary
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return _dictionary.Keys;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            return TryGetValue(binder.Name, out result);
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            this[binder.Name] = value;
            return true;
        }

        /// <summary>
        /// Returns the default value of the type if the type is a value type, otherwise null.
        /// </summary>
        protected static object GetDefault(Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        #region IXmlSerializable

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Null values are left out.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            var noNamespaces = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            foreach (var item in _dictionary.ToArray().Where(i => i.Value != null))
            {
                Type type = item.Value.GetType();
                writer.WriteStartElement(VariableTagName);
                writer.WriteAttributeString("Name", item.Key);
                writer.WriteAttributeString("Type", type.FullName + ", " + type.Assembly.GetName().Name);
                TypeConverter converter = TypeDescriptor.GetConverter(type);
                if (IsTextConverter(converter))
                    writer.WriteString(converter.ConvertToInvariantString(item.Value));
                else
                    new XmlSerializer(type).Serialize(writer, item.Value, noNamespaces);
                writer.WriteEndElement();
            }
        }

        public void ReadXml(XmlReader reader)
        {
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;

            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                string name = reader.GetAttribute("Name");
                string typeName = reader.GetAttribute("Type");
                if (string.IsNullOrEmpty(typeName))
                    throw new XmlException(string.Format(Properties.Resources.Msg_DictionaryItemTypeNotSpecified, name));
                Type type = FindType(typeName);
                if (type == null)
                    throw new XmlException(string.Format(Properties.Resources.Msg_DictionaryItemTypeNotFound, typeName, name));

                try
                {
                    TypeConverter converter = TypeDescriptor.GetConverter(type);
                    if (IsTextConverter(converter))
                    {
                        _dictionary[name] = converter.ConvertFromInvariantString(reader.ReadElementContentAsString());
                    }
                    else
                    {
                        reader.ReadStartElement();
                        _dictionary[name] = new XmlSerializer(type).Deserialize(reader);
                        reader.MoveToContent();
                        reader.ReadEndElement();
                    }
                }
                catch (Exception ex) when (!(ex is XmlException))
                {
                    throw new XmlException(string.Format(Properties.Resources.Msg_VariableDictionaryFieldReadValueError, name, typeName), ex);
                }
            }
            reader.ReadEndElement();
        }

        private static bool IsTextConverter(TypeConverter converter)
        {
            return converter.CanConvertTo(typeof(string)) && converter.CanConvertFrom(typeof(string));
        }

        /// <summary>
        /// Finds a type written as "Namespace.Type, Assembly", also among the assemblies already
        /// loaded when its assembly cannot be loaded by that name.
        /// </summary>
        private static Type FindType(string typeName)
        {
            string fullName = typeName.Split(',')[0].Trim();
            return Type.GetType(typeName, false)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName, false)).FirstOrDefault(t => t != null);
        }

        #endregion
    }
}
