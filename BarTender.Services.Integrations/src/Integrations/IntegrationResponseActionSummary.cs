/*
 * Holds the status of an integration action reported back to a web request. It serializes to XML
 * under an IntegrationActionStatus root with no namespace, and to JSON through ToJson. ToJson
 * works on a copy so it can escape backslashes without altering the original. A helper also turns
 * a Months flag value into a list of month numbers.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Xml.Serialization;

using Seagull.Framework.Serialization;
using Seagull.Framework.Extensions;

namespace BarTender.Services.Integrations.Integrations
{
    /// <summary>
    /// WebRequestIntegrationResponseActionSummary
    /// </summary>
    [Serializable]
    [XmlRoot("IntegrationActionStatus", Namespace = "")]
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

        [XmlArray("ActionMessages")]
        [XmlArrayItem("Message")]
        public List<ActionMessage> Messages { get; set; }

        /// <summary>
        /// Create a JSON version of the response summary
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            string strJson;

            // The copy is made by serializing this object to a string and reading it back. Its
            // three string properties, and the string properties of each message, then have every
            // backslash doubled before JSON serialization. If any step throws, the catch
            // serializes this object as it stands.
            try
            {
                // Clone the object so that we're not modifying the original
                WebRequestIntegrationResponseActionSummary responseActionSummary =
                    Serializer.FromString<WebRequestIntegrationResponseActionSummary>(Serializer.ToString(this));

                // Escape backslashes for JSON
                EscapeBackslashForJsonStringProperties(responseActionSummary);

                // Escape backslashes for JSON
                foreach (ActionMessage actionMessage in responseActionSummary.Messages)
                    EscapeBackslashForJsonStringProperties(actionMessage);

                strJson = new JavaScriptSerializer().Serialize(responseActionSummary);
            }
            catch
            {
                // Fallback to build our own
                strJson = new JavaScriptSerializer().Serialize(this);
            }

            return strJson;
        }

        /// <summary>
        /// Escape the backslashes in any string properties
        /// </summary>
        /// <param name="obj"></param>
        private static void EscapeBackslashForJsonStringProperties(object obj)
        {
            // Uses reflection over the public properties. For example, a Status of C:\in becomes
            // C:\\in.
            PropertyInfo[] propertyInfos = obj.GetType().GetProperties();
            foreach (PropertyInfo propertyInfo in propertyInfos)
            {
                if (propertyInfo.PropertyType == typeof(string))
                {
                    string stringValue = propertyInfo.GetValue(obj, null) as string;
                    stringValue = stringValue.Replace(@"\", @"\\");
                    propertyInfo.SetValue(obj, stringValue, null);
                }
            }
        }

        /// <summary>
        /// XmlSerializer calls this by naming convention, so the ActionMessages element is left out
        /// when the list is empty.
        /// </summary>
        public bool ShouldSerializeMessages()
        {
            return this.Messages.Count >= 1;
        }
    }

    public static class MonthsExtension
    {
        /// <summary>
        /// Bit i of the value stands for month i + 1, and only the lowest twelve bits are checked.
        /// For example, a value with bits 0 and 11 set gives the list 1, 12.
        /// </summary>
        public static List<int> ToNumberList(this Months value)
        {
            const int monthCount = 12;
            var months = new List<int>();
            for (var i = 0; i < monthCount; i++)
            {
                if ((value & (Months)(1 << i)) != 0)
                {
                    months.Add(i + 1);
                }
            }
            return months;
        }
    }
}
