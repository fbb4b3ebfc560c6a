using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

using Seagull.Integrations.Actions;
using Seagull.Integrations.Integrations;
using Seagull.Integrations.Properties;

namespace Seagull.Integrations.Actions
{
	/// <summary>
	/// Provides the <b>ReadSerialPort</b> action.
	/// </summary>
	/// <remarks>
	/// This action is used to read data from a serial port.
	/// </remarks>
	[Serializable] 
	[XmlRoot("ReadSerialPortAction")]
    public class ReadSerialPortAction : IntegrationAction
	{
		/// <summary>
		/// Initializes a new instance of the ReadSerialPortAction class.
		/// </summary>
		public ReadSerialPortAction()
		{
			// Default Property Initializations
			InitializeProperties_ReadSerialPortAction();
		}

		/// <overloads>
		/// <summary>
		/// Called when the action is run.
		/// </summary>
		/// <remarks>
		/// Designers should override this method to carry out the actions of the concrete IntegrationAction.
		/// When overridding this method, the designer should call Validate before carrying out the actions.
		/// </remarks>
		/// </overloads>
		/// <summary>
		/// Performs the processing for this action.
		/// </summary>
		/// <returns>The action that was just run.</returns>
		/// <param name="actionContext">The <b>ActionContext</b> to use when running this action.</param>
		/// <param name="actionProperties">The action properties to be executed.</param>
		protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
		{
			ThrowIfCanceled();

			ReadSerialPortAction properties = actionProperties as ReadSerialPortAction;

			// Create the serial port connection.
			SerialPortConnection connection = null;
			try
			{
				ThrowIfCanceled();

				connection = SerialPortConnection.CreateSerialPortConnection(properties, actionContext);

				ThrowIfCanceled();

				// Initialize the trigger event
				properties.TriggerEvent.Decoder = properties.Encoding.ToSystemTextEncoding().GetDecoder();
				properties.TriggerEvent.Initialize();


				// Open the connection
				connection.ReceiveData();
				// Listening starts only after the trigger is initialized, so no received data
				// reaches an uninitialized trigger.
				connection.StartListening();

				// Wait till the event is triggered or the action is cancelled.
				string dataContent = string.Empty;
				bool done = false;
				// The outer loop waits for new data and the inner loop drains what has already
				// arrived, so a trigger that fires partway through buffered data is seen without
				// waiting for another signal.
				do
				{
					// Wait for data or cancellation request.
					WaitHandle[] waitHandles = new WaitHandle[] 
						{ 
							CancelToken.WaitHandle,
							properties.TriggerEvent.DataArrivedEvent
						};
					// Returns as soon as either cancellation is requested or data arrives; there
					// is no timeout, so this step waits indefinitely until one of the two happens.
					WaitHandle.WaitAny(waitHandles);

					// Check cancellation status
					ThrowIfCanceled();

					// Note: Must use a do loop here because we are testing for conditions that we don't want to cause infinite loops.

					do
					{
						// Check trigger event
						if (properties.TriggerEvent.ProcessData(true))
						{
							// Get data and break out of the loop.
							dataContent = properties.TriggerEvent.StringRead.ToString();
							// Setting done ends the outer loop; the break alone leaves only the
							// inner loop.
							done = true;
							break;
						}

						// Check for cancellation
						ThrowIfCanceled();
					}
					while (properties.TriggerEvent.HasMoreData());
				}
				while (done == false);

                // Runs even when DataContentVariable is empty, before the variable-specific
                // handling below.
                properties.ContentData.SaveToVariables(dataContent, actionContext.Variables, properties.DataContentVariable);

				// Save serial data to a variable.
                if (!String.IsNullOrEmpty(properties.DataContentVariable))
				{
					// Bytes are taken from the stored variable rather than dataContent, so they
					// match whatever SaveToVariables wrote there.
					if (actionContext.Variables.Contains(properties.DataContentVariable) &&
						!String.IsNullOrEmpty(actionContext.Variables[properties.DataContentVariable]))
					{
						actionContext.Variables["SerialPortContentsBytes"] = properties.Encoding.ToSystemTextEncoding().GetBytes(actionContext.Variables[properties.DataContentVariable]);
					}
					else
					{
						// An absent or empty value is normalized to an empty string with null
						// bytes, so both outputs always exist once a variable name is set.
						actionContext.Variables["SerialPortContentsBytes"] = null;
						actionContext.Variables[properties.DataContentVariable] = string.Empty;
					}

					// The result mirrors the variables, so callers see the same text and bytes as
					// the workflow.
					actionContext.Response.Result.Properties[properties.DataContentVariable] = actionContext.Variables[properties.DataContentVariable];
					actionContext.Response.Result.Properties["SerialPortContentsBytes"] = actionContext.Variables["SerialPortContentsBytes"];
				}
			}
			finally
			{
				// Null when CreateSerialPortConnection threw or cancellation came before it
				// returned, so there is nothing to close.
				if (connection != null)
				{
					connection.Close();
				}

				// Messages written on the run-time properties object are copied to this action so
				// they are reported even when the run throws.
				properties.MessageCollection.ForEach(actionMessage =>
												{
												    MessageCollection.Add(actionMessage);
												});
			}

			// Reached only when the trigger fired; cancellation leaves through the exception
			// thrown by ThrowIfCanceled.
			return base.OnRun(actionContext, actionProperties);
		}

		/// <summary>
		/// Validates the action properties and throws an exception if the properties are not valid.
		/// </summary>
		protected override void OnValidate()
		{
			// Call the base class.
			base.OnValidate();

			// Check for a valid port
			string error = string.Empty;
			if (Port.IsValid(out error) == false)
			{
				// Port errors reuse the write-serial-port message text and append the detail
				// returned by IsValid.
				throw new InvalidIntegrationActionException(Resources.Msg_WriteSerialPort_InvalidSerialPortSetting, DisplayName, error);
			}

			// Check the trigger event
			if (TriggerEvent == null)
			{
				throw new InvalidIntegrationActionException(Resources.Msg_ReadSerialPort_InvalidValue, DisplayName, "StreamDataEvent", "null");
			}

			// Check data encoding
			try
			{
				// Called only to see whether the configured encoding can be converted; any
				// exception becomes a validation error naming the encoding.
				Encoding.ToSystemTextEncoding();
			}
			catch (Exception caughtException)
			{
				throw new InvalidIntegrationActionException(Resources.Msg_WriteSerialPort_InvalidCodePage, DisplayName, Encoding, caughtException.Message);
			}
		}

		/// <summary>
		/// Writes a message to the message collection.
		/// </summary>
		/// <param name="actionContext">The <see cref="ActionContext"/>.</param>
		/// <param name="messageLevel">The level of the message.</param>
		/// <param name="message">A message.</param>
		/// <param name="args">A parameter list.</param>
		public new void WriteMessage(ActionContext actionContext, ActionMessageLevel messageLevel, string message, params object[] args)
		{
			base.WriteMessage(actionContext, messageLevel, message, args);
		}

        /// <summary>
        /// Returns the list of variables that will be output by the action.
        /// </summary>
        /// <param name="unconditional">When true, list the variables that will always be output by the action. When false, list all possible variables that may be output by the action.
        /// The default value is false.</param>
        /// <returns>
        /// The list of variables that will be output by the action.
        /// </returns>
        public override List<VariableInfo> GetOutputVariableInfoList(bool unconditional)
        {
            // Always asks the base for the full list, whatever the unconditional flag is.
            List<VariableInfo> outputVariables = base.GetOutputVariableInfoList(false);

            // Uses IsNullOrWhiteSpace here, while OnRun uses IsNullOrEmpty, so a whitespace-only
            // name is written at run time but not listed.
            if (!string.IsNullOrWhiteSpace(DataContentVariable))
            {
                outputVariables.Add(new VariableInfo(DataContentVariable, typeof(string), null));
            }

            // Sorted by name with the default culture-sensitive string comparison.
            outputVariables.Sort(delegate(VariableInfo info1, VariableInfo info2) { return info1.VariableName.CompareTo(info2.VariableName); });

            return outputVariables;
        }

        #region Properties

        /// <summary>
		/// Initializes the action properties.
		/// </summary>
		/// <remarks>
		/// 	<para>
		///		Note that any changes to the property initializations should also be made to the static Default* properties.
		///		</para>
		/// </remarks>
		public void InitializeProperties_ReadSerialPortAction()
		{
			// Default Property Initializations
            Port = new SerialInterfacePort();
            Encoding = ActionTextEncoding.UnicodeUTF8;
            // By default the read completes after 200 idle units with no new data.
            TriggerEvent = new IdleStreamDataEvent(200);
            ReadFromInboundCounnection = false;        
            ContentData = new ContentData();
            Name = Resources.DefaultValue_ReadSerialPortAction_Name;
			TypeName = MakeActionTypeName(Name);
			// Must stay in step with the DefaultValue attribute on DataContentVariable, since the
			// serializer omits values equal to it.
			DataContentVariable = "EventData";
		}

		/// <summary>
		/// The serial port to be read from.
		/// </summary>
		[XmlElement]
		public SerialInterfacePort Port
		{
			get;
			set;
		}

        /// <summary>
        /// The encoding.
        /// </summary>
        [XmlAttribute()]
        [System.ComponentModel.DefaultValue(ActionTextEncoding.UnicodeUTF8)]
        public ActionTextEncoding Encoding
        {
            get;
            set;
        }

        /// <summary>
        /// The character sequence trigger.
        /// </summary>
        [XmlElement("TriggerEvent.CharacterSequence", typeof(CharacterSequenceStreamDataEvent))]
        [XmlElement("TriggerEvent.Idle", typeof(IdleStreamDataEvent))]
        [XmlElement("TriggerEvent.CharacterNumber", typeof(CharacterNumberStreamDataEvent))]
        public StreamDataEvent TriggerEvent
        {
            get;
            set;
        }

        /// <summary>
        /// If true, read from the inbound socket connection (only for outbound connection).  The default value is false.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool ReadFromInboundCounnection
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the content data.
        /// <b><c>null</c></b> when not set.
        /// </summary>
        [XmlElement]
        public ContentData ContentData
        {
            get;
            set;
        }
      
        /// <summary>
        /// A variable to receive the data read from the serial port.
        /// </summary>
        [XmlAttribute()]
        [DefaultValue("EventData")]
        public string DataContentVariable
        {
            get;
            set;
        }

        #endregion
    }
}
