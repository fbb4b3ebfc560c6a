using System;
using BarTender.Services.Integrations.Actions;
using BarTender.Services.Integrations.Properties;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BarTender.Services.Integrations.Integrations
{
	/// <summary>
	/// Reads messages from a MSMQ (Microsoft Message Queue) queue
	/// </summary>
    [Serializable]
    [XmlRoot("MessageQueueIntegration")]
    public class MessageQueueIntegration : Integration
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public MessageQueueIntegration()
		{
			// The work is kept in a public method so tests can re-run it; the resulting values
			// match the DefaultValue attributes, so unchanged settings are left out of the XML.
			InitializeProperties_MessageQueueIntegration();
		}

		/// <summary>
		/// This code is a separate method so that we can call a virtual method from the class constructor.
		/// Otherwise, the constructor will reset the properties set by a derived class.
		/// This method should only be called by the constructor and the class unit test
		/// </summary>
		public void InitializeProperties_MessageQueueIntegration()
		{
			// Empty means no queue is named, and the user is asked to choose one.
			Queue = string.Empty;
			QueueMessageFormat = QueueMessageFormat.XML;
			// UTF-8 is used when a message does not say its own encoding.
			QueueMessageEncoding = ActionTextEncoding.UnicodeUTF8;
			Transactional = false;
			CreateIfNotExist = false;
			Name = Resources.DefaultValue_MessageQueueIntegration_Name;
			// The type name is fixed from the default name at construction.
			TypeName = MakeIntegrationTypeName(Name);
		}


		/// <summary>
		/// The name of the queue to access. If empty, a prompt is made to the end user to select a Queue from their machine.
		/// </summary>
		[XmlAttribute]
		[DefaultValue("")]
		public string Queue { get; set; }

		/// <summary>
		/// The format of the queue message.
		/// </summary>
        [XmlAttribute]
		[DefaultValue(QueueMessageFormat.XML)]
		public QueueMessageFormat QueueMessageFormat { get; set; }


		/// <summary>
		/// The default encoding of the received message.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(ActionTextEncoding.UnicodeUTF8)]
		public ActionTextEncoding QueueMessageEncoding { get; set; }


		/// <summary>
		/// Participate in any transaction that may be open. Not supported by design-designer actions that read queues.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(false)]
		public bool Transactional { get; set; }


		/// <summary>
		/// Create the queue if it does not exist
		/// </summary>
		[XmlAttribute]
		[DefaultValue(false)]
		public bool CreateIfNotExist { get; set; }
	}
}
