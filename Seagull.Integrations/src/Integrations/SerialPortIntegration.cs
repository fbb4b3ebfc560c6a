/*
 * Runs an integration that opens a serial port, sends a welcome message, then loops waiting for
 * either cancellation or incoming data, and handles each complete chunk of text that the
 * configured trigger event detects. For each trigger, the received text and a timestamp are saved
 * as variables on a cloned action context, a response is sent back, the actions run, and the
 * trigger count is increased. The connection is created in OnRun and closed in its finally block
 * or by Dispose. InitializeProperties_SerialPortIntegration sets the defaults: UTF-8, an idle
 * trigger and empty messages, and empty messages are left out of the XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Xml.Serialization;
using Seagull.Framework.Serialization;
using Seagull.Framework.Web.JsonSchema.Attributes;
using Seagull.Integrations.Actions;
using Seagull.Integrations.Design.UI;
using Seagull.Integrations.Properties;
using Seagull.Support;

namespace Seagull.Integrations.Integrations
{
	[Serializable]
	[XmlRoot("SerialPortIntegration")]
	public class SerialPortIntegration : Integration, IDisposable
	{
		/// <summary>
		/// Created in each OnRun and shared with OnRunProcessTrigger for responses, and with
		/// IsOpened and Close.
		/// </summary>
		SerialPortConnection _serialPortConnection;
		/// <summary>
		/// Backing field of Encoding. It defaults to UTF-8 and supplies the decoder that OnRun
		/// gives to TriggerEvent.
		/// </summary>
		System.Text.Encoding _encoding;

		public SerialPortIntegration() {
			// Initialize properties
			this.InitializeProperties_SerialPortIntegration();
		}

		public void Dispose() {
			this.Close();
		}

		protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties) {
			SerialPortIntegration integrationAction = actionProperties as SerialPortIntegration;

			this.WriteMessage(actionContext, ActionMessageLevel.Info, Resources.Msg_SerialPortIntegration_Started, integrationAction.Name);

			try {
				_serialPortConnection = SerialPortConnection.CreateSerialPortConnection(this, actionContext);
				// Do connect
				ThrowIfCanceled();
				_serialPortConnection.SendString(CancelToken, actionContext.Variables.SubstituteTwice(integrationAction.WelcomeMessage));

				_serialPortConnection.StartListening();

				// The decoder must be assigned before TriggerEvent.Initialize is called.
				TriggerEvent.Decoder = _encoding.GetDecoder();

				TriggerEvent.Initialize();

				while (this.KeepRunning) {
					WaitHandle[] eventHandles = {
						CancelToken.WaitHandle,
						TriggerEvent.DataArrivedEvent
					};
					// Blocks until cancellation is signalled or data arrives. A cancel then
					// becomes an exception through ThrowIfCanceled in the inner loop.
					WaitHandle.WaitAny(eventHandles);

					// Cloned once per wake-up, so every trigger handled in the inner loop writes
					// to the same clone and the original context stays unchanged.
					ActionContext actionContextClone = actionContext.Clone();
					// Drains buffered data. It repeats while HasMoreData and KeepRunning both
					// hold, so one arrival carrying several triggers is handled several times.
					do {
						ThrowIfCanceled();
						if (TriggerEvent.ProcessData(true)) {
							bool success = false;
							try
							{
								this.OnRunProcessTrigger(actionContextClone, (string)integrationAction.ResponseMessage);

								// Reached only when trigger handling returns without throwing.
								TriggerEvent.Reset();

								// トリガー後のアクションが成功したときのみ、トリガーカウントを増やす
								success = this.Actions.RunSuccessfully;
							}
							catch
							{
								success = false;
								// Rethrowing ends the run. The finally block below still counts
								// this trigger as failed first.
								throw;
							}
							finally
							{
								// Runs on success and on failure, so each detected trigger is
								// counted exactly once. It is counted as a success only when the
								// actions ran successfully.
								this.IncreaseTriggerCount(success);  // must call
							}
						}
					} while (TriggerEvent.HasMoreData() && this.KeepRunning);

				}
			}
			finally {
				if (_serialPortConnection != null) {
					_serialPortConnection.Close();
				}
			}

			// Reached only when KeepRunning turns false without an exception.
			return base.OnRun(actionContext, actionProperties);
		}

		protected override void OnValidate() {
			base.OnValidate();

			string errorMessage = string.Empty;
			// Port reports why its settings are invalid, and that text goes into the exception.
			if (!Port.IsValid(out errorMessage)) {
				throw new InvalidIntegrationActionException(Resources.Msg_SerialPortIntegration_InvalidSeiralPortSetting, this.DisplayName, errorMessage);
			}

			if (TriggerEvent == null) {
				throw new InvalidIntegrationActionException(Resources.Msg_SerialPortIntegration_InvalidSetting, this.DisplayName, "StreamDataEvent", "null");
			}
		}

		public override List<VariableInfo> GetBuiltInVariableInfoList() {
			List<VariableInfo> result = base.GetBuiltInVariableInfoList();
			result.AddRange(this.GetBuiltInEventDataVariableInfoList(ContentData.ContentDataType));
			// The value is the current port name, or null when no Port is set.
			result.Add(new VariableInfo("SerialPortName", typeof(System.String), (this.Port != null)? this.Port.PortName : null));
			// Sorted by name, so the order does not depend on the order in which entries were
			// added.
			result.Sort((info1, info2) => info1.VariableName.CompareTo(info2.VariableName));
			return result;
		}

		public new void WriteMessage(ActionContext actionContext, ActionMessageLevel messageLevel, string message, params object[] args)
		{
			base.WriteMessage(actionContext, messageLevel, message, args);
		}

		/// <summary>
		/// Determines whether [is opened].
		/// </summary>
		/// <returns>
		/// 	<c>true</c> if [is opened]; otherwise, <c>false</c>.
		/// </returns>
		public bool IsOpened() {
			// True only while running, after OnRun has created a connection, and while that
			// connection reports itself open.
			return (this.Status == IntegrationActionStatus.Running) && (_serialPortConnection != null) && _serialPortConnection.IsOpen();
		}

		/// <summary>
		/// Variables are set before the response is sent, so SubstituteTwice can fill them into the
		/// response. EventTime uses a 24-hour clock with no leading hour zero, so 9:05:03 PM gives
		/// "21:05:03".
		/// </summary>
		void OnRunProcessTrigger(ActionContext actionContext, string responseMessage) {
			// Save event data to variables
			string eventData = TriggerEvent.StringRead.ToString();
			actionContext.Variables["InitialEventData"] = eventData;
			actionContext.Variables["EventDate"] = DateTime.Now.ToString("M/d/yyyy");
			actionContext.Variables["EventTime"] = DateTime.Now.ToString("H:mm:ss");
			actionContext.Variables["SerialPortName"] = this.Port.PortName;

			this.ContentData.SaveToVariables(eventData, actionContext.Variables, "EventData");

			WriteMessage(actionContext, ActionMessageLevel.Info, "{0}={1}", "InitialEventData", actionContext.Variables["InitialEventData"]);
			WriteMessage(actionContext, ActionMessageLevel.Info, "{0}={1}", "EventData", actionContext.Variables["EventData"]);
			WriteMessage(actionContext, ActionMessageLevel.Info, "{0}={1}", "EventTime", actionContext.Variables["EventTime"]);
			WriteMessage(actionContext, ActionMessageLevel.Info, "{0}={1}", "IntegrationDescription", actionContext.Variables["IntegrationDescription"]);
			WriteMessage(actionContext, ActionMessageLevel.Info, "{0}={1}", "EventDate", actionContext.Variables["EventDate"]);
			WriteMessage(actionContext, ActionMessageLevel.Info, "{0}={1}", "EventTime", actionContext.Variables["EventTime"]);
			WriteMessage(actionContext, ActionMessageLevel.Info, "{0}={1}", "SerialPortName", actionContext.Variables["SerialPortName"]);
			// Send response message
			try {
				// A timeout only logs a warning and the actions still run. Any other exception
				// propagates.
				_serialPortConnection.SendString(CancelToken, actionContext.Variables.SubstituteTwice(responseMessage));
			} catch (TimeoutException ex) {
				WriteMessage(actionContext, ActionMessageLevel.Warning, Resources.Msg_SerialPortIntegration_SendResponseMessageWarning, this.Port.PortName, ex.Message);
			}
			this.RunActions(actionContext);
		}

		/// <summary>
		/// Does nothing if OnRun has not yet created a connection.
		/// </summary>
		void Close() {
			if (_serialPortConnection != null) {
				_serialPortConnection.Close();
			}
		}

		/// <summary>
		/// Called by the constructor. TypeName is derived from the default Name, so the order of
		/// these two lines matters.
		/// </summary>
		public void InitializeProperties_SerialPortIntegration() {
			Port = new SerialInterfacePort();
			_encoding = System.Text.Encoding.UTF8;
			TriggerEvent = new IdleStreamDataEvent(200);
			WelcomeMessage = string.Empty;
			ResponseMessage = string.Empty;
			Name = Resources.DefaultValue_SerialPortIntegration_Name;
			TypeName = MakeIntegrationTypeName(Name);
		}

		/// <summary>
		/// Gets or sets the Serial Port.
		/// </summary>
		/// <value>The Serial Port.</value>
		[XmlElement]
		public SerialInterfacePort Port { get; set; }

		/// <summary>
		/// コネクションが確立してから送信するメッセージ。空文字であれば送信しない。
		/// </summary>
		[DefaultValue("")]
		[XmlElement]
		public SerializableString WelcomeMessage { get; set; }

		/// <summary>
		/// 受信時に返すにメッセージ。空文字であれば送信しない。
		/// </summary>
		[DefaultValue("")]
		[XmlElement]
		public SerializableString ResponseMessage { get; set; }

		/// <summary>
		/// Gets or sets the encoding.
		/// </summary>
		/// <value>The encoding.</value>
		[XmlAttribute]
		public ActionTextEncoding Encoding {
			// Round-trips through the code page, so only encodings that ToActionTextEncoding maps
			// are represented.
			get { return _encoding.CodePage.ToActionTextEncoding(); }
			set { _encoding = value.ToSystemTextEncoding(); }
		}

		/// <summary>
		/// Gets or sets the stream data event.
		/// </summary>
		/// <value>The stream data event.</value>
		[XmlElement("TriggerEvent.CharacterSequence", typeof(CharacterSequenceStreamDataEvent))]
		[XmlElement("TriggerEvent.Idle", typeof(IdleStreamDataEvent))]
		[XmlElement("TriggerEvent.CharacterNumber", typeof(CharacterNumberStreamDataEvent))]
		public StreamDataEvent TriggerEvent { get; set; }

		#region Serialize methods
		/// <summary>
		/// Together with DefaultValue(""), this keeps empty messages out of the XML.
		/// </summary>
		public bool ShouldSerializeWelcomeMessage() {
			return !String.IsNullOrEmpty(this.WelcomeMessage);
		}

		public bool ShouldSerializeResponseMessage() {
			return !String.IsNullOrEmpty(this.ResponseMessage);
		}
		#endregion Serialize methods
	}
}
