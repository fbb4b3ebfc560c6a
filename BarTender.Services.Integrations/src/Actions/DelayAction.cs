using System;
using System.ComponentModel;
using System.Xml.Serialization;
using BarTender.Services.Integrations.Properties;

namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// The DelayAction waits for a given amount of time between other actions.
    /// </summary>
    [XmlRoot("DelayAction")]
    [Serializable]
    public class DelayAction : IntegrationAction
    {
        /// <summary>
        /// Pauses between actions for DelayMilliseconds.
        /// </summary>
        public DelayAction()
        {
            InitializeProperties_DelayAction();
        }

        public void InitializeProperties_DelayAction()
        {
            // -1 means use the default delay, matching DefaultValue, so it is not written.
            DelayMilliseconds = -1;
            Name = Resources.DefaultValue_DelayAction_Name;
            TypeName = MakeActionTypeName(Name);
        }

        /// <summary>
        /// The amount of time in milliseconds to wait between other actions.  Use the
        /// value -1 to use the default value.
        /// </summary>
        [XmlAttribute, DefaultValue(-1)]
        public int DelayMilliseconds { get; set; }
    }
}
