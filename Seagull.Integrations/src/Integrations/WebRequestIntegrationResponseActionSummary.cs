/*
 * Holds the status of an integration action (version, status, wait status, validation flag and
 * messages) for XML output under the root IntegrationActionStatus and for JSON output. ToJson
 * round-trips this object through Serializer and escapes backslashes in the string properties of
 * the result and of each of its messages. Only then does it pass that result to
 * JavaScriptSerializer; if any step throws, it serializes this object unescaped instead.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using Seagull.Framework.Serialization;

namespace Seagull.Integrations.Integrations
{
    [XmlRoot("IntegrationActionStatus", Namespace = "")]
    [Serializable]
    public class WebRequestIntegrationResponseActionSummary
    {
        public WebRequestIntegrationResponseActionSummary()
        {
            Messages = new List<ActionMessage>();
        }

        [XmlElement]
        public string Version { get; set; }

        [XmlElement]
        public string Status { get; set; }

        [XmlElement]
        public string WaitStatus { get; set; }

        [XmlElement]
        public bool Validated { get; set; }

        [XmlArray("ActionMessages"), XmlArrayItem("Message")]
        public List<ActionMessage> Messages { get; set; }

        public string ToJson()
        {
            var javaScriptSerializer = new JavaScriptSerializer();

            string json;

            try
            {
                // Escaping runs on the object rebuilt from this round trip, not on this instance.
                var copyOfResults = Serializer.FromString<WebRequestIntegrationResponseActionSummary>(Serializer.ToString(this));

                // do not display a properties backslash -- needs to be \\
                EscapeBackslashForJsonStringProperties(copyOfResults);

                foreach (var actionMessage in copyOfResults.Messages)
                {
                    EscapeBackslashForJsonStringProperties(actionMessage);
                }

                json = javaScriptSerializer.Serialize(copyOfResults);
            }
            catch
            {
                // to be safe, if there is some kind of exception, serialize the real object
                json = javaScriptSerializer.Serialize(this);
            }

            return json;
        }

        /// <summary>
        /// Doubles the backslashes in each public string property read by reflection, so C:\x
        /// becomes C:\\x; a null string property makes Replace throw, sending ToJson to its
        /// fallback.
        /// </summary>
        static void EscapeBackslashForJsonStringProperties(object obj)
        {
            PropertyInfo[] propertyInfos = obj.GetType().GetProperties();

            foreach (var propertyInfo in propertyInfos)
            {
                if (propertyInfo.PropertyType == typeof(string))
                {
                    var propertyValue = propertyInfo.GetValue(obj, null) as string;
                    propertyValue = propertyValue.Replace("\\", "\\\\");
                    propertyInfo.SetValue(obj, propertyValue, null);
                }
            }
        }

        /// <summary>
        /// XmlSerializer checks this ShouldSerialize method, so ActionMessages is written only when
        /// at least one message exists.
        /// </summary>
        public bool ShouldSerializeMessages()
        {
            return Messages.Count >= 1;
        }
    }
}
