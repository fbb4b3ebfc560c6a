using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Seagull.Integrations.Properties;
using Seagull.Integrations.Integrations;
using Seagull.Framework;

namespace Seagull.Integrations.Actions
{
    [Serializable]
    [XmlRoot("WriteSerialPortAction")]
    public class WriteSerialPortAction : IntegrationAction
    {
        /// <summary>
        /// Initialize default properties of the Action.
        /// </summary>
        public void InitializeProperties_WriteSerialPortAction()
        {
            // The port, message target and encoding are given defaults here so a newly created
            // action never holds null for them.
            Port = new Integrations.SerialInterfacePort();

            Message = new DataTarget();

            Encoding = ActionTextEncoding.UnicodeUTF8;

            SendToInboundCounnection = false;

            // Name is displayed in left pane of "Integration Action".
            Name = Resources.DefaultValue_WriteSerialPortAction_Name;
            // TypeName is used by Serializable
            TypeName = MakeActionTypeName(Name);
        }

        #region Properties

        /// <summary>
        /// Gets or sets the serial Port.
        /// </summary>
        [XmlElement]
        public Integrations.SerialInterfacePort Port { get; set; }

        /// <summary>
        /// Gets or sets the Message data target.
        /// </summary>
        [XmlElement]
        public DataTarget Message { get; set; }

        /// <summary>
        /// Gets or sets the text encoding.
        /// </summary>
        [DefaultValue(ActionTextEncoding.UnicodeUTF8)]
        [XmlAttribute]
        public ActionTextEncoding Encoding { get; set; }

        /// <summary>
        ///  Gets or sets a value indicating whether send to inbound connection.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool SendToInboundCounnection { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="WriteSerialPortAction"/> class. 
        /// </summary>
        public WriteSerialPortAction()
        {
            InitializeProperties_WriteSerialPortAction();
        }
        #endregion

        #region Methods

        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
        {
            var actionParameters = actionProperties as WriteSerialPortAction;
            SerialPortConnection connection = null;

            try
            {
                ThrowIfCanceled();

                connection = SerialPortConnection.CreateSerialPortConnection(actionParameters, actionContext);

                // The check reads the Encoding of actionParameters, from which the message and port
                // also come.
                if (actionParameters.Encoding == ActionTextEncoding.Binary)
                {
                    byte[] binaryValue = actionParameters.Message.ToValueBytes(actionContext.Variables, CancelToken);
                    connection.SendBytes(CancelToken, binaryValue);
                }
                else
                {
                    // When the message is neither text nor binary, nothing is sent and no error is
                    // raised.
                    if (actionParameters.Message.IsText == true)
                    {
                        string stringValue = actionParameters.Message.ToStringValue(actionContext.Variables, CancelToken);
                        connection.SendString(CancelToken, stringValue);
                    }
                    else if (actionParameters.Message.IsBinary == true)
                    {
                        // The message is binary but no binary encoding was chosen, so a warning is
                        // logged and the raw bytes are still sent.
                        WriteMessage(actionContext, ActionMessageLevel.Warning, Resources.Msg_WriteSerialPortAction_IsNotOptedBinaryEncoding);
                        byte[] binaryValue = actionParameters.Message.ToValueBytes(actionContext.Variables, CancelToken);
                        connection.SendBytes(CancelToken, binaryValue);
                    }
                }
            }
            finally
            {
                // The finally block closes the port on success, failure and cancellation alike;
                // connection stays null if creation or the first cancel check threw.
                if (connection != null)
                {
                    connection.Close();
                    connection = null;
                }
                // Messages collected on actionParameters are copied into this instance's
                // collection even when the send failed.
                actionParameters.MessageCollection.ForEach(actionMessage => MessageCollection.Add(actionMessage));
            }

            return base.OnRun(actionContext, actionProperties);
        }

        protected override void OnValidate()
        {
            //Validates integration action configuration at runtime using PrintSchedulerLauncher utility.
            base.OnValidate();
            string invalidFields = string.Empty;

            // Despite the name, true means the port settings are invalid. They are checked only
            // when not sending to the inbound connection, and then a null port counts as invalid.
            bool isComSettingValid = (SendToInboundCounnection == false && (Port == null || Port.IsValid(out invalidFields) == false));
            if (isComSettingValid)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_WriteSerialPort_InvalidSerialPortSetting, DisplayName, invalidFields);
            }

            //Validates a text file source
            try
            {
                DataTarget.Validate(Message);
            }
            catch (ArgumentNullException)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_WriteSerialPort_MessageIsEmpty, DisplayName);
            }
            catch (Exception ex)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_WriteSerialPort_InvalidMessageSetting, DisplayName, ex.Message);
            }

            //Validates if the argument of code page is supported.
            try
            {
                // Called only for the exception it throws when the codepage cannot be loaded on
                // this machine.
                Encoding.ToSystemTextEncoding();
            }
            catch (Exception ex)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_WriteSerialPort_InvalidCodePage, DisplayName, Encoding.ToCodePage(), ex.Message);
            }
        }

        /// <summary>
        /// Writes a line to the message queue items.
        /// </summary>
        /// <param name="actionContext">An integration context.</param>
        /// <param name="messageLevel">An ActionMessageLevel.</param>
        /// <param name="message">An message type of string.</param>
        /// <param name="args">An arguments of message.</param>
        public new void WriteMessage(ActionContext actionContext, ActionMessageLevel messageLevel, string message, params object[] args)
        {
            base.WriteMessage(actionContext, messageLevel, message, args);
        }
        #endregion
    }
}
