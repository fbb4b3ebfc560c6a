/*
 * Holds the settings shared by socket actions: text encoding, remote host and port, keep-alive,
 * send timeout, protocol, and an optional client address and port. This constructor runs before
 * any derived class's initializer, so a derived class can overwrite the values set here.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

using BarTender.Services.Integrations.Properties;

namespace BarTender.Services.Integrations.Actions
{
    [Serializable]
    public class SocketAction : IntegrationAction
    {
        public SocketAction() :
            base()
        {
            InitializeProperties_SocketAction();
        }

        public void InitializeProperties_SocketAction()
        {
            this.Encoding = ActionTextEncoding.UnicodeUTF8;
            HostName = string.Empty;
            Port = 0;
            KeepAlive = true;
            SendTimeout = 0;
            Protocol = SocketProtocol.Tcp;
            ClientIPAddress = string.Empty;
            ClientPort = 0;
            // Name is not assigned in this class, so this TypeName is computed from whatever Name
            // the IntegrationAction constructor left. SendSocketAction recomputes TypeName after
            // it sets its own Name.
            TypeName = MakeActionTypeName(Name);
        }

        [XmlAttribute]
        [DefaultValue(ActionTextEncoding.UnicodeUTF8)]
        public ActionTextEncoding Encoding { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string HostName { get; set; }

        [XmlAttribute]
        [DefaultValue(0)]
        public int Port { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        public bool KeepAlive { get; set; }

        [XmlAttribute]
        [DefaultValue(0)]
        public int SendTimeout { get; set; }

        [XmlAttribute]
        [DefaultValue(SocketProtocol.Tcp)]
        public SocketProtocol Protocol { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string ClientIPAddress { get; set; }

        [XmlAttribute]
        [DefaultValue(0)]
        public int ClientPort { get; set; }
    }
}
