using System;
using System.Xml.Serialization;
using BarTender.Services.Integrations.Properties;

namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// Writes a message at the given level using the shared action settings.
    /// </summary>
    [XmlRoot("MessageAction")]
    [Serializable]
    public class MessageAction : IntegrationAction
    {
        public MessageAction()
        {
            InitializeProperties_MessageAction();
        }

        public void InitializeProperties_MessageAction()
        {
            // Defaults to Info, one level more detailed than the base MinimumMessageLevel default
            // of Error.
            Level = ActionMessageLevel.Info;
            Message = new DataTarget();
            Name = Resources.DefaultValue_WriteMessageAction_Name;
            // Must follow Name so the type name uses this action's default name.
            TypeName = MakeActionTypeName(Name);
        }

        /// <summary>
        /// Identifies the minimum level of messages that will cause this action to respond with an event.
        /// </summary>
        [XmlAttribute]
        public ActionMessageLevel Level { get; set; }

        /// <summary>
        /// The message to write.
        /// </summary>
        [XmlElement()]
        public DataTarget Message { get; set; }
    }
}
