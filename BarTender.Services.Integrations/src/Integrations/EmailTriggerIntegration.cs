using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Seagull.Framework.Serialization;
using System.Xml;
using BarTender.Services.Integrations.Integrations;


namespace BarTender.Services.Integrations.Integrations
{
    #region EmailTriggerIntegration Class

    /// <summary>Monitors a mail folder for new messages. When one arrives, the trigger event executes any actions within the integration.</summary>
    [Serializable]
    [XmlRoot("EmailTriggerIntegration")]
    public class EmailTriggerIntegration : Integration
    {

        #region Initialization

        /// <summary>Instantiates a new EmailTriggerIntegration and initializes its property values.</summary>
        public EmailTriggerIntegration()
        {
            InitializeProperties_EmailTriggerIntegration();
        }

        /// <summary>Initializes the property values of the EmailTriggerIntegration.</summary>
        public void InitializeProperties_EmailTriggerIntegration()
        {
            MailSetup = new MailSetup();
            // 60000 milliseconds is a poll once a minute. This value must stay equal to the
            // DefaultValue on CheckInterval.
            CheckInterval = 60000;
            // "*" together with the Wildcard filter type matches every subject.
            Subject = "*";
            SubjectFilterType = FilterType.Wildcard;
            EnableSSL = false;
            EmailDetectionAction = EmailArrivalAction.Delete;
            ForwardTo = string.Empty;
            ContentSource = MailContentSource.Body;
            // A null AttachmentFolder and a null BodyFile match their DefaultValue(null), so
            // neither element is written until one is assigned.
            AttachmentFolder = null;
            BodyFile = null;
            BodyFileEncoding = ActionTextEncoding.UnicodeUTF8;

            // Name is set before TypeName because the type name is built from it.
            Name = Properties.Resources.DefaultValue_EmailTriggerIntegration_Name;
            // This must run after Name is set.
            TypeName = MakeIntegrationTypeName(Name);
        }

        #endregion

        #region Properties

        /// <summary>
        /// How often (in milliseconds) to poll the mail server for messages.
        /// </summary>
        [DefaultValue(60000)]
        [XmlAttribute]
        public int CheckInterval { get; set; }

        /// <summary>
        /// The subject filter for the messages to handle.
        /// </summary>
        [XmlAttribute]
        [DefaultValue("*")]
        public string Subject { get; set; }

        /// <summary>Whether to use wildcards or to handle the Subject string as a regular expression.</summary>
        [XmlAttribute]
        [DefaultValue(FilterType.Wildcard)]
        public FilterType SubjectFilterType { get; set; }

        /// <summary>
        /// EnableSSL is false by default, and the serializer leaves out the false value.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool EnableSSL { get; set; }

        /// <summary>
        /// This value must stay equal to the constructor's value, Delete, so that an omitted
        /// attribute reloads as Delete.
        /// </summary>
        [DefaultValue(EmailArrivalAction.Delete)]
        [XmlAttribute]
        public EmailArrivalAction EmailDetectionAction { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string ForwardTo { get; set; }

        /// <summary>
        /// MailSetup has no DefaultValue, so the element is always written whenever it is not null.
        /// </summary>
        [XmlElement]
        public MailSetup MailSetup { get; set; }

        [DefaultValue(MailContentSource.Body)]
        [XmlElement]
        public MailContentSource ContentSource { get; set; }

        /// <summary>
        /// The folder that receives the attachments of a message.
        /// </summary>
        [XmlElement]
        [DefaultValue(null)]
        public FolderTarget AttachmentFolder { get; set; }

        /// <summary>
        /// The file that receives the body of a message.
        /// </summary>
        [DefaultValue(null)]
        [XmlElement]
        public FileTarget BodyFile { get; set; }

        /// <summary>
        /// The text encoding used for the BodyFile.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(ActionTextEncoding.UnicodeUTF8)]
        public ActionTextEncoding BodyFileEncoding { get; set; }
        #endregion
    }
    #endregion
}
