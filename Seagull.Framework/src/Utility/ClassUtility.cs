using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace Seagull.Framework.Utility
{
    public static class ClassUtility
    {
        /// <summary>
        /// Copies the object by writing it to XML and reading it back, so the copy shares nothing
        /// with the source. Only what XmlSerializer writes (public read/write members) is copied.
        /// </summary>
        public static T DeepClone<T>(T source)
        {
            if (source == null)
                return default(T);

            var serializer = new XmlSerializer(source.GetType());
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, source);
                stream.Position = 0;
                return (T)serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// Reads a public property by name; throws MissingMethodException when there is none.
        /// </summary>
        public static object InvokeObjectGetProperty(object target, string propertyName)
        {
            return target.GetType().InvokeMember(propertyName, BindingFlags.GetProperty, null, target, null);
        }

        /// <summary>
        /// Sets a public property by name; throws MissingMethodException when there is none.
        /// </summary>
        public static void InvokeObjectSetProperty(object target, object value, string propertyName)
        {
            target.GetType().InvokeMember(propertyName, BindingFlags.SetProperty, null, target, new[] { value });
        }
    }
}
