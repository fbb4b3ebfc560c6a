namespace Seagull.Framework.Serialization
{
    using System;
    using System.Collections.Concurrent;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// XML serialization helpers shared by every part. XmlSerializer instances are cached per type
    /// and root tag, because each one built with a root override creates a new assembly.
    /// </summary>
    public static class Serializer
    {
        private static readonly ConcurrentDictionary<Tuple<Type, string>, XmlSerializer> Serializers =
            new ConcurrentDictionary<Tuple<Type, string>, XmlSerializer>();

        private static readonly ConcurrentDictionary<string, Type> FoundTypes = new ConcurrentDictionary<string, Type>();

        /// <summary>
        /// Returns the cached serializer of the type. A null or empty root tag keeps the type's own
        /// root element name.
        /// </summary>
        public static XmlSerializer GetXmlSerializer(Type type, string rootTagName)
        {
            rootTagName = rootTagName ?? string.Empty;
            return Serializers.GetOrAdd(Tuple.Create(type, rootTagName), key => rootTagName.Length == 0
                ? new XmlSerializer(type)
                : new XmlSerializer(type, new XmlRootAttribute(rootTagName)));
        }

        /// <summary>
        /// The object as an XML document without declaration or xsi/xsd namespace declarations.
        /// </summary>
        public static string ToString(object obj)
        {
            return ToString(obj, null);
        }

        /// <summary>
        /// As ToString(obj), with the root element renamed; null keeps the type's own root name.
        /// </summary>
        public static string ToString(object obj, string rootTagName)
        {
            var settings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true };
            using (var stringWriter = new StringWriter(CultureInfo.InvariantCulture))
            {
                using (var writer = XmlWriter.Create(stringWriter, settings))
                {
                    Serialize(writer, obj, rootTagName);
                }
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Reads an object from XML. A root element other than the type's own name is accepted, so
        /// objects written by WriteObject under their type name read back too.
        /// </summary>
        public static T FromString<T>(string xml)
        {
            using (var reader = new XmlTextReader(new StringReader(xml)) { WhitespaceHandling = WhitespaceHandling.Significant, XmlResolver = null })
            {
                reader.MoveToContent();
                var serializer = GetXmlSerializer(typeof(T), null);
                if (!serializer.CanDeserialize(reader))
                {
                    serializer = GetXmlSerializer(typeof(T), reader.LocalName);
                }
                return (T)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Writes the object as an element into a document being written; without a tag the element
        /// takes the name of the object's type.
        /// </summary>
        public static void WriteObject(XmlWriter writer, object obj, string tagName = null)
        {
            Serialize(writer, obj, string.IsNullOrEmpty(tagName) ? obj.GetType().Name : tagName);
        }

        /// <summary>
        /// Reads the element the reader stands on, written by WriteObject under the given tag, and
        /// leaves the reader after it.
        /// </summary>
        public static T ReadObjectRoot<T>(XmlReader reader, string tagName)
        {
            return (T)GetXmlSerializer(typeof(T), tagName).Deserialize(reader);
        }

        /// <summary>
        /// Finds a public, non-abstract class of the given short name in the loaded assemblies;
        /// null when there is none.
        /// </summary>
        public static Type FindType(string typeName)
        {
            Type type;
            if (FoundTypes.TryGetValue(typeName, out type))
            {
                return type;
            }

            type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(GetTypes)
                .FirstOrDefault(t => t.Name == typeName && t.IsClass && !t.IsAbstract && (t.IsPublic || t.IsNestedPublic));
            if (type != null)
            {
                FoundTypes[typeName] = type;
            }
            return type;
        }

        private static Type[] GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null).ToArray();
            }
        }

        private static void Serialize(XmlWriter writer, object obj, string rootTagName)
        {
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            GetXmlSerializer(obj.GetType(), rootTagName).Serialize(writer, obj, namespaces);
        }
    }
}
