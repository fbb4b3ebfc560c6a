/*
 * Holds an integration action's state as two keyed dictionaries plus an XML string, and
 * round-trips it through XML with the framework Serializer. FromXML rewrites older assembly names
 * in the text and loads an assembly before it deserializes. The three GUID properties read entries
 * from Fields through GetGuidField, which builds on GetField. A missing, blank or unparsable entry
 * yields Guid.Empty rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Seagull.Framework.Serialization;
using Seagull.Framework.Collections;
using System.ComponentModel;

namespace Seagull.IntegrationUI.Messaging.Models
{
    [XmlRoot("IntegrationActionState")]
    [Serializable()]
    public class IntegrationActionState
    {
        public IntegrationActionState()
        {
            // Both dictionaries start empty, so a freshly constructed instance exposes no null
            // collections.
            this.Fields = new DynamicConcurrentDictionary();
            this.State = new DynamicConcurrentDictionary();

            this.IntegrationActionPropertiesXml = string.Empty;
        }

        [XmlElement()]
        public SerializableString IntegrationActionPropertiesXml { get; set; }

        [XmlElement()]
        public DynamicConcurrentDictionary Fields { get; set; }

        [XmlElement()]
        [DefaultValue("")]
        public DynamicConcurrentDictionary State { get; set; }

        [XmlIgnore()]
        public Guid IntegrationGUID { get { return this.GetGuidField("IntegrationGUID"); } }

        [XmlIgnore()]
        public Guid ActionGUID { get { return this.GetGuidField("ActionGUID"); } }

        [XmlIgnore()]
        public Guid IntegrationFileGUID { get { return this.GetGuidField("IntegrationFileGUID"); } }

        public string ToXml()
        {
            return Serializer.ToString(this);
        }

        public static IntegrationActionState FromXML(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                throw new ArgumentException("The xml string must not be empty or null.");
            }

            // Need to replace the these assemblies as they are no longer used.
            xml = xml.Replace("Seagull.Integrations", "BarTender.Services.Integrations");
            // Both earlier prefixes are mapped to the same name, so type references in older XML
            // point at the assembly loaded below.
            xml = xml.Replace("Seagull.Repository.FileTargets", "BarTender.Services.Integrations");

            // All objects from our DLLs must have already been loaded. 
            AppDomain.CurrentDomain.Load("BarTender.Services.Integrations");

            // Runs only after the text rewrite and the assembly load above.
            return Serializer.FromString<IntegrationActionState>(xml);
        }

        public void ForEachVariableItem(Action<string, string> onEachItem)
        {
            foreach (var item in this.State.Dictionary)
            {
                // The null check sits inside the loop, so a null callback walks the entries
                // without calling anything.
                if (onEachItem != null)
                {
                    // The value comes from GetStringValue by key rather than item.Value, so every
                    // callback receives a string.
                    onEachItem(item.Key, this.State.GetStringValue(item.Key));
                }
            }
        }

        private string GetField(string fieldName)
        {
            if (string.IsNullOrWhiteSpace(fieldName))
            {
                return string.Empty;
            }

            // A fresh instance asked for "ActionGUID" returns an empty string here without
            // touching the indexer.
            if (this.Fields == null || this.Fields.Count == 0)
            {
                return string.Empty;
            }

            object value = this.Fields[fieldName];

            if (value == null)
            {
                return string.Empty;
            }
            else
            {
                return value.ToString();
            }
        }

        // Core for IntegrationGUID, ActionGUID & IntegrationFileGUID
        private Guid GetGuidField(string fieldName)
        {
            string value = this.GetField(fieldName);

            if (string.IsNullOrWhiteSpace(value))
            {
                return Guid.Empty;
            }

            Guid result = Guid.Empty;

            // An entry "abc" fails to parse and yields Guid.Empty, while a well-formed GUID string
            // is returned as parsed.
            bool retVal = (Guid.TryParse(value, out result));

            if (retVal == false)
            {
                return Guid.Empty;
            }

            return result;
        }
    }
}
