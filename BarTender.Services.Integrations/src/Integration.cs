/*
 * Serializable definition of an integration: the group of actions it runs, its startup type, its
 * trigger limits and its content data. Because it derives from IntegrationAction, an integration
 * carries the same base properties as an action.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

using BarTender.Services.Integrations.Integrations;

namespace BarTender.Services.Integrations
{
    [XmlRoot("Integration")]
    [Serializable]
    public class Integration : IntegrationAction
    {
        public Integration()
            : base()
        {
            InitializeProperties_Integration();
        }

        public void InitializeProperties_Integration()
        {
            this.Actions = new ActionGroup();
            // -1 is both the constructor value and the DefaultValue, so the attribute is left out
            // of the XML while it is unchanged.
            MaxTriggerCount = -1;
            StartupType = IntegrationStartupType.Manual;
            this.ContentData = new ContentData();
            // IgnoreErrors is inherited from IntegrationAction, and every new integration starts
            // with it turned on.
            IgnoreErrors = true;
            MaxFailedTriggerCount = -1;
        }

        [XmlElement("ActionGroup")]
        public ActionGroup Actions { get; set; }

        [XmlAttribute]
        [DefaultValue(-1)]
        public int MaxTriggerCount { get; set; }

        [XmlAttribute]
        [DefaultValue(-1)]
        public int MaxFailedTriggerCount { get; set; }

        [XmlAttribute]
        [DefaultValue(IntegrationStartupType.Manual)]
        public IntegrationStartupType StartupType { get; set; }

        [XmlElement]
        public ContentData ContentData { get; set; }
    }
}
