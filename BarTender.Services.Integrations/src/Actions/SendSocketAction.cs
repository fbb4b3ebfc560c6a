/*
 * Adds the settings needed to send data to the shared socket settings: the data source, whether to
 * send over the inbound connection, and a send buffer size that defaults to 8192.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

using BarTender.Services.Integrations.Properties;

namespace BarTender.Services.Integrations.Actions
{
    [XmlRoot("SendSocketAction")]
    [Serializable]
    public class SendSocketAction : SocketAction
    {
        public SendSocketAction() :
            base()
        {
            InitializeProperties_SendSocketAction();
        }

        public void InitializeProperties_SendSocketAction()
        {
            this.Source = new DataTarget();
            this.SendToInboundConnection = false;
            this.SendBufferSize = 8192;
            this.Name = Resources.DefaultValue_SendSocketDataAction_Name;
            // This runs after the SocketAction constructor, so the Name and TypeName set here
            // replace the TypeName the base computed.
            this.TypeName = MakeActionTypeName(Name);
        }

        [XmlElement]
        public DataTarget Source { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool SendToInboundConnection { get; set; }

        [XmlAttribute]
        [DefaultValue(8192)]
        public int SendBufferSize { get; set; }
    }
}
