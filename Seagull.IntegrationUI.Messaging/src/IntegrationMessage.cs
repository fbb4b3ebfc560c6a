using System;
using System.Data.Linq.Mapping;
using System.Xml.Serialization;
using System.Data.Linq;
using Seagull.Framework.Serialization;
using Seagull.IntegrationUI.Messaging.Models;
using Seagull.IntegrationUI.Messaging.Models.Interfaces;
using Seagull.Wpf.Mvvm;
using Seagull.Framework.Extensions;

namespace Seagull.IntegrationUI.Messaging
{
    /// <summary>
    /// This is the main serializable class used for logging information on a message.  it maps one-to-one with the database
    /// columns.
    /// </summary>
    [Table(Name = "IntegrationMessages")]
    [XmlRoot("Message")]
    [global::System.Serializable]
    public class IntegrationMessage : PropertyNotifierBase, IIntegrationMessage
    {
        #region Fields

        private long _messageID;
        private int _messageNumber;
        private long _messageTimestampTicks;
        private Guid _actionGUID;
        private Guid _parentGUID;
        private Guid _integrationGUID;
        private Guid _connectionGUID;
        private Guid _integrationEventGUID;
        private Guid _integrationFileGUID;
        private bool _ignoreFiltering;
        private IntegrationMessageType _messageType;
        /// <summary>
        /// Defaults to Error, so a message built without an explicit level is treated as the most
        /// severe until set.
        /// </summary>
        private IntegrationMessageSeverityLevel _severityLevel = IntegrationMessageSeverityLevel.Error;
        /// <summary>
        /// Local time, taken when the instance is constructed; a stored or deserialized value
        /// replaces it.
        /// </summary>
        private DateTime _time = DateTime.Now;
        private string _message = string.Empty;
        private string _integrationName = string.Empty;
        private string _actionName = string.Empty;
        private string _user = string.Empty;
        private string _source = string.Empty;
        private string _integrationFileName = string.Empty;
        private string _serviceSource = string.Empty;
        private string _serviceInstanceName = string.Empty;
        private string _machineName = string.Empty;
        private string _integrationActionStateCompressed = string.Empty;
        private string _integrationActionStateUncompressed = string.Empty;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public IntegrationMessage()
        {
        }

        #region Serialized Data

        /// <summary>
        /// Gets or sets MessageID
        /// </summary>
        [Column(Name = "MessageID", AutoSync = AutoSync.OnInsert, DbType = "BigInt", IsDbGenerated = true, IsPrimaryKey = true)]
        public long MessageID
        {
            get { return _messageID; }
            set
            {
                // SetProperty presumably raises the change notification already; the explicit call
                // below raises it again, so listeners may see MessageID change twice.
                SetProperty(ref _messageID, value, () => MessageID);
                NotifyOfPropertyChange(() => MessageID);
            }
        }

        /// <summary>
        /// Gets or sets SeverityLevelString
        /// </summary>
        [Column(Name = "Severity", DbType = "NVarChar(Max)")]
        public string SeverityLevelString
        {
            // The text form of the enum, so the column holds values such as "Warning" that the
            // setter below reads back.
            get { return SeverityLevel.ToString(); }
            set
            {
                // Matching is case-insensitive. A value that fits none of the four names leaves
                // SeverityLevel unchanged, and a null value throws.
                switch (value.ToLower())
                {
                    case "trace":
                        {
                            SeverityLevel = IntegrationMessageSeverityLevel.Trace;
                            break;
                        }

                    case "information":
                        {
                            SeverityLevel = IntegrationMessageSeverityLevel.Information;
                            break;
                        }

                    case "warning":
                        {
                            SeverityLevel = IntegrationMessageSeverityLevel.Warning;
                            break;
                        }

                    case "error":
                        {
                            SeverityLevel = IntegrationMessageSeverityLevel.Error;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Gets or sets SeverityLevel
        /// </summary>
        [XmlElement]
        public IntegrationMessageSeverityLevel SeverityLevel
        {
            get { return _severityLevel; }
            set
            {
                // SeverityLevelString has no field of its own, so binding to it needs a separate
                // notification whenever the level changes.
                SetProperty(ref _severityLevel, value, () => SeverityLevel);
                NotifyOfPropertyChange(() => SeverityLevelString);
            }
        }

        /// <summary>
        ///  Gets or sets TimeStamp
        /// </summary>
        [XmlElement]
        [Column(Name = "MessageTimestamp", DbType = "DateTime")]
        public DateTime MessageTimestamp
        {
            // MessageTimestamp and MessageTimestampTicks are stored separately, and nothing here
            // keeps them in step.
            get { return _time; }
            set { SetProperty(ref _time, value, () => MessageTimestamp); }
        }

        /// <summary>
        /// Gets or sets MessageNumber
        /// </summary>
        [XmlIgnore]
        [Column(Name = "MessageNumber", DbType = "Int")]
        public int MessageNumber
        {
            get { return _messageNumber; }
            set { SetProperty(ref _messageNumber, value, () => MessageNumber); }
        }

        /// <summary>
        /// Gets or sets Message
        /// </summary>
        [XmlElement]
        [Column(Name = "Message", DbType = "NVarChar(Max)")]
        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value, () => Message); }
        }

        /// <summary>
        /// Gets or sets IntegrationName
        /// </summary>
        [Column(Name = "IntegrationName", DbType = "NVarChar(Max)")]
        public string IntegrationName
        {
            get { return _integrationName; }
            set { SetProperty(ref _integrationName, value, () => IntegrationName); }
        }

        /// <summary>
        /// Gets or sets ActionName
        /// </summary>
        [XmlElement]
        [Column(Name = "ActionName", DbType = "NVarChar(Max)")]
        public string ActionName
        {
            get { return _actionName; }
            set { SetProperty(ref _actionName, value, () => ActionName); }
        }

        /// <summary>
        /// Gets or sets User
        /// </summary>
        [XmlElement]
        [Column(Name = "User", DbType = "NVarChar(Max)")]
        public string User
        {
            get { return _user; }
            set { SetProperty(ref _user, value, () => User); }
        }

        /// <summary>
        /// Gets or sets Source
        /// </summary>
        [XmlElement]
        [Column(Name = "Source", DbType = "NVarChar(Max)")]
        public string Source
        {
            get { return _source; }
            set { SetProperty(ref _source, value, () => Source); }
        }

        /// <summary>
        /// Gets or sets MessageTimestampTicks
        /// </summary>
        [XmlElement]
        [Column(Name = "MessageTimestampTicks", DbType = "BigInt")]
        public long MessageTimestampTicks
        {
            get { return _messageTimestampTicks; }
            set { SetProperty(ref _messageTimestampTicks, value, () => MessageTimestampTicks); }
        }

        /// <summary>
        /// Gets or sets ActionGUID
        /// </summary>
        [XmlElement]
        [Column(Name = "ActionGUID", DbType = "UniqueIdentifier")]
        public Guid ActionGUID
        {
            get { return _actionGUID; }
            set { SetProperty(ref _actionGUID, value, () => ActionGUID); }
        }

        /// <summary>
        /// Gets or sets ParentGUID
        /// </summary>
        [XmlElement]
        [Column(Name = "ParentGUID", DbType = "UniqueIdentifier")]
        public Guid ParentGUID
        {
            get { return _parentGUID; }
            set { SetProperty(ref _parentGUID, value, () => ParentGUID); }
        }

        /// <summary>
        /// Gets or sets IntegrationGUID
        /// </summary>
        [XmlElement]
        [Column(Name = "IntegrationGUID", DbType = "UniqueIdentifier")]
        public Guid IntegrationGUID
        {
            get { return _integrationGUID; }
            set { SetProperty(ref _integrationGUID, value, () => IntegrationGUID); }
        }

        /// <summary>
        /// Gets or sets ConnectionGUID
        /// </summary>
        [XmlElement]
        [Column(Name = "ConnectionGUID", DbType = "UniqueIdentifier")]
        public Guid ConnectionGUID
        {
            get { return _connectionGUID; }
            set { SetProperty(ref _connectionGUID, value, () => ConnectionGUID); }
        }

        /// <summary>
        /// Gets or sets IntegrationEventGUID
        /// </summary>
        [XmlElement]
        [Column(Name = "IntegrationEventGUID", DbType = "UniqueIdentifier")]
        public Guid IntegrationEventGUID
        {
            get { return _integrationEventGUID; }
            set { SetProperty(ref _integrationEventGUID, value, () => IntegrationEventGUID); }
        }

        /// <summary>
        /// Gets or sets IntegrationFileGUID
        /// </summary>
        [Column(Name = "IntegrationFileGUID", DbType = "UniqueIdentifier")]
        [XmlElement]
        public Guid IntegrationFileGUID
        {
            get { return _integrationFileGUID; }
            set { SetProperty(ref _integrationFileGUID, value, () => IntegrationFileGUID); }
        }

        /// <summary>
        /// Gets or sets IntegrationFileName
        /// </summary>
        [Column(Name = "IntegrationFileName", DbType = "NVarChar(Max)")]
        [XmlElement]
        public string IntegrationFileName
        {
            get { return _integrationFileName; }
            set { SetProperty(ref _integrationFileName, value, () => IntegrationFileName); }
        }

        /// <summary>
        /// Gets or sets IgnoreFiltering
        /// </summary>
        [XmlElement]
        public bool IgnoreFiltering
        {
            // This has no Column attribute, so it goes to XML only and is not stored in the table.
            get { return _ignoreFiltering; }
            set { SetProperty(ref _ignoreFiltering, value, () => IgnoreFiltering); }
        }

        /// <summary>
        /// Gets or sets ServiceSource
        /// </summary>
        [XmlElement]
        [Column(Name = "ServiceSource", DbType = "NVarChar(Max)")]
        public string ServiceSource
        {
            get { return _serviceSource; }
            set { SetProperty(ref _serviceSource, value, () => ServiceSource); }
        }

        /// <summary>
        /// Gets or sets ServiceInstanceName
        /// </summary>
        [XmlElement]
        [Column(Name = "ServiceInstanceName", DbType = "NVarChar(Max)")]
        public string ServiceInstanceName
        {
            get { return _serviceInstanceName; }
            set { SetProperty(ref _serviceInstanceName, value, () => ServiceInstanceName); }
        }

        /// <summary>
        /// Gets or sets MessageType
        /// </summary>
        [XmlElement]
        [Column(Name = "MessageType", DbType = "Int")]
        public IntegrationMessageType MessageType
        {
            get { return _messageType; }
            set { SetProperty(ref _messageType, value, () => MessageType); }
        }

        /// <summary>
        /// Gets or sets MachineName
        /// </summary>
        [XmlElement]
        [Column(Name = "MachineName", DbType = "NVarChar(Max)")]
        public string MachineName
        {
            get { return _machineName; }
            set { SetProperty(ref _machineName, value, () => MachineName); }
        }

        /// <summary>
        /// Gets or sets IntegrationActionStateCompressed
        /// </summary>
        [XmlElement]
        [Column(Name = "IntegrationActionState", DbType = "NVarChar(Max)")]
        public string IntegrationActionStateCompressed
        {
            get { return _integrationActionStateCompressed; }
            set
            {
                // The raw value is kept as given, so reading this property returns exactly what
                // was stored or serialized.
                _integrationActionStateCompressed = value;
                // When the text cannot be unzipped, it is taken as already uncompressed and used
                // unchanged as the state text.
                try
                {
                    IntegrationActionState = _integrationActionStateCompressed.UnZip();
                }
                catch
                {
                    // A null value also ends up here, assuming UnZip throws on null, so the state
                    // becomes null and HasMessageState is false.
                    IntegrationActionState = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets IntegrationActionState
        /// </summary>
        [XmlIgnore]
        public string IntegrationActionState
        {
            // This is set only through IntegrationActionStateCompressed; setting it directly does
            // not update the compressed column value.
            get { return _integrationActionStateUncompressed; }
            set { SetProperty(ref _integrationActionStateUncompressed, value, () => IntegrationActionState); }
        }

        #endregion

        /// <summary>
        /// By definition this property specifies that this message has more detailed message state information.
        /// </summary>
        [XmlIgnore]
        public bool HasMessageState
        {
            // Whitespace-only state text counts as having no state.
            get { return !string.IsNullOrWhiteSpace(IntegrationActionState); }
        }

        /// <summary>
        /// By definition this property represents that this message is an Integration Event.
        /// </summary>
        [XmlIgnore]
        public bool IsIntegrationEvent
        {
            // The type alone is not enough; a message with no state text is never treated as an
            // event.
            get { return MessageType == IntegrationMessageType.IntegrationEvent && HasMessageState; }
        }

        /// <summary>
        /// By definition this property represents that this message is an Action Event.
        /// </summary>
        [XmlIgnore]
        public bool IsActionEvent
        {
            get { return MessageType == IntegrationMessageType.ActionEvent && HasMessageState; }
        }

        /// <summary>
        /// True if Integration or Action Event.
        /// </summary>
        [XmlIgnore]
        public bool IsIntegrationOrActionEvent
        {
            get { return IsIntegrationEvent || IsActionEvent; }
        }

        /// <summary>
        /// Instance reference for the purpose of designing windows, bindings and data templates in a DataGrid.
        /// </summary>
        public IntegrationMessage ThisMessage
        {
            // Returns the instance itself so that a template can bind to the whole message through
            // one property path.
            get { return this; }
        }

        /// <summary>
        /// Converts Log Message instance to xml string.
        /// </summary>
        /// <returns></returns>
        public string ToXml()
        {
            // Properties marked XmlIgnore, such as MessageNumber and the uncompressed state, are
            // left out of the XML.
            return Serializer.ToString(this);
        }
    }
}
