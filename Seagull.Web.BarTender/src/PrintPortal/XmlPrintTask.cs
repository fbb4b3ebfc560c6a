using Seagull.Forms;
using Seagull.IO;
using Seagull.Services.PrintScheduler;
using Seagull.Web.BarTender.Database;
using Seagull.Web.BarTender.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Seagull.Web.BarTender.PrintPortal
{
	/// <summary>
	/// Defines a Print Portal print task that uses BarTender web print portal xml script api.
	/// </summary>
	public class XmlPrintTask
	{
		public bool CloseDocumentAfterCompletion { get; set; }

		/// <summary>
		/// Gets the string used to identify the client print operation at the server.
		/// </summary>
		public string ClientPrintCode { get; private set; }
		/// <summary>
		/// Gets or sets a value indicating that after a successful print the document file changes should be written back to the storage.
		/// </summary>
		public bool DoInteractiveUpdate { get; set; }

		private PrintData _printData;

		/// <summary>
		/// Initializes a new instance of the XmlPrintTask class.
		/// </summary>
		public XmlPrintTask(PrintData printData)
		{
			this._printData = printData;
			this.DoInteractiveUpdate = false;
		}

		/// <summary>
		/// Executes the XML Print task.
		/// </summary>
		/// <returns>Returns a result indicating success of the operation.</returns>
		public XMLTaskResponse ExecuteRequest()
		{
			BtXmlAction task = new BtXmlAction();

			// Set our xml print request string
			Log.Trace("Creating xml print request...");
			task.XmlString = this.CreateXMLPrintRequestString();
			Log.Trace("XML Print request data: {0}", RemoveDocumentPassword(task.XmlString));
			task.PollingSleepTime = new System.TimeSpan(0, 0, 0, 0, 50);
			task.CloseDocumentsAfterCompletion = this.CloseDocumentAfterCompletion;
			task.TreatErrorMessagesAsFailure = false;

			// Send the print data to server
			BtXmlResult result = task.RunSynchronous();
			XMLTaskResponse response = new XMLTaskResponse(TaskTypes.Print, result, this._printData);

			// Check for errors
			if (response.XMLResponse != null)
			{
				response.Status = this.GetStatusFromXmlResponse(response.XMLResponse);
			}

			// This checks the scheduler's own status, not the recomputed one. A run the scheduler
			// finished can still have response.Status set to Failure without the generic error
			// message being added.
			if (result.Status != ActionStatus.Success)
			{
				ActionMessage noOutputMessage = new ActionMessage();
				noOutputMessage.Category = Resources.BarTenderPrintPortal;
				noOutputMessage.Severity = ActionMessage.MessageSeverity.Error;
				noOutputMessage.ID = 10000;
				noOutputMessage.Text = Resources.PrintJobErrorMessage;
				response.ActionMessages.Add(noOutputMessage);
				if (result.Exception != null)
				{
					Log.Exception(result.Exception, "Failed to export print preview for document {0}", _printData.Filename);
				}
				foreach (ActionMessage message in result.Messages)
				{
					switch (message.Severity)
					{
						case ActionMessage.MessageSeverity.Error:
							Log.Error(message.Text);
							break;
						case ActionMessage.MessageSeverity.Information:
							Log.Info(message.Text);
							break;
						case ActionMessage.MessageSeverity.Warning:
							Log.Warning(message.Text);
							break;
					}
				}
			}

			bool dataEntryRequired = response.DataEntryResponse != null && response.DataEntryResponse.DataEntryRequired;
			// The client print code exists only after a completed print-to-file job. If data entry
			// is still pending, no file has been written yet.
			if (this._printData.PrintToFile && response.Status == ActionStatus.Success && !dataEntryRequired)
			{
				this.ClientPrintCode = this.GetClientPrintCode();
			}

			return response;
		}

		/// <summary>
		/// Creates the XML print request string.
		/// </summary>
		private string CreateXMLPrintRequestString()
		{
			bool printToFile = _printData.PrintToFile;
			bool copies = _printData.SpecifyCopies;
			bool serialNumbers = _printData.SpecifySerialNumbers;
			bool pdf = _printData.SelectedPrinter.Source.ToLowerInvariant() == "pdf";
			bool hasStartingPosition = _printData.HasSetStartingPosition;
			
			List<XElement> dataEntryControls = new List<XElement>();
			if (_printData.SubmittedDataEntryData.DataEntryValues != null)
			{
				XElement element;
				foreach (string key in _printData.SubmittedDataEntryData.DataEntryValues.Keys)
				{
					element = new XElement("DataEntryControl", new XAttribute("Name", key), new XElement("Value", _printData.SubmittedDataEntryData.DataEntryValues[key]));
					dataEntryControls.Add(element);
				}
			}

			// For Always no condition attribute is written. Saving then depends only on
			// SaveAtEndOfJob.
			XAttribute saveAfterPrintCondition = null;
			switch (_printData.AdminSettings.SaveAfterPrintCondition)
			{
				case DocumentSaveConditions.IfModified:
					saveAfterPrintCondition = new XAttribute("SaveAfterPrintCondition", "IfModified");
					break;
				case DocumentSaveConditions.IfSerialized:
					saveAfterPrintCondition = new XAttribute("SaveAfterPrintCondition", "IfSerialized");
					break;
				case DocumentSaveConditions.Always:
					break;
			}
			XAttribute doInteractiveUpdateXml = (this.DoInteractiveUpdate) ? new XAttribute("InteractiveUpdate", true) : null;
			XAttribute documentPassword = (String.IsNullOrEmpty(this._printData.DocumentPassword)) ? null : new XAttribute("DocumentPassword", this._printData.DocumentPassword);

			XDocument doc = new XDocument(
				new XElement("XMLScript",
					new XAttribute("Version", "2.0"),
					new XAttribute("Interactive", true),
					new XAttribute("ID", this._printData.SubmittedDataEntryData.DocumentID),
					new XElement("Command",
						new XElement("Print",
							saveAfterPrintCondition,
							doInteractiveUpdateXml,
							new XElement("Format",
								new XAttribute("SaveAtEndOfJob", this._printData.AdminSettings.SaveAfterPrint),
								new XAttribute("CloseAtEndOfJob", this.CloseDocumentAfterCompletion),
								documentPassword,
								this._printData.Filename),
							new XElement("PrintSetup",
								new XElement("Printer", pdf ? this._printData.GetDocumentsCurrentServerPrinterName() : this._printData.SelectedPrinter.ServerPrinterName),
								new XElement("PrintToFile", printToFile),
								hasStartingPosition ? new XElement("StartingPosition", this._printData.StartingPosition) : null,
								printToFile ? new XElement("PrintToFileName", this._printData.PrintToFileName) : null,
								printToFile ? new XElement("PrintToFileLicense", this._printData.PrintLicense) : null,
								copies ? new XElement("IdenticalCopiesOfLabel", this._printData.Copies) : null,
								serialNumbers ? new XElement("NumberSerializedLabels", this._printData.SerialNumbers) : null
							),
							dataEntryControls 
						)
					)
				)
			);
			StringWriter stringWriter = new StringWriter();
			doc.Save(stringWriter);


			return stringWriter.ToString();
		}

		/// <summary>
		/// Reads the data from the client print code file.
		/// </summary>
		/// <returns></returns>
		private string GetClientPrintCode()
		{
			// The print-to-file output is read once and then deleted. A missing or unreadable file
			// gives an empty code, not an exception.
			if (!File.Exists(this._printData.PrintToFileName))
			{
				Log.Error("Could not get client print code. Path {0} does not exist.", this._printData.PrintToFileName);
				return String.Empty;
			}
			try
			{
				string text = File.ReadAllText(this._printData.PrintToFileName);
				File.Delete(this._printData.PrintToFileName);
				return text;
			}
			catch (Exception ex)
			{
				Log.Exception(ex, "Failed to retrieve client print code for document {0}. PrintCodePath={1}", _printData.Filename, _printData.PrintToFileName);
			}
			return String.Empty;
		}

		/// <summary>
		/// Gets the status of print job from the xml response of BarTender.
		/// </summary>
		/// <param name="xmlResponse"></param>
		/// <returns></returns>
		private ActionStatus GetStatusFromXmlResponse(XDocument xmlResponse)
		{
			// Perform basic null checks to make sure the print job xml was returned from scripting api.
			if (xmlResponse == null)
			{
				return ActionStatus.Failure;
			}

			XElement responseElement = xmlResponse.Element("Response");
			if (responseElement == null)
			{
				Log.Error("Could not find Response element");
				return ActionStatus.Failure;
			}

			XElement commandElement = responseElement.Element("Command");
			if (commandElement == null)
			{
				Log.Error("Could not find Command element");
				return ActionStatus.Failure;
			}

			XElement printElement = commandElement.Element("Print");
			if (printElement == null)
			{
				Log.Error("Could not find Print element");
				return ActionStatus.Failure;
			}

			// Find out if job was completed.
			if (printElement.AttributeAsBool("JobCompleted", false))
			{
				return ActionStatus.Success;
			}

			// Find out if we stopped because of data entry...
			string jobLastStatus = printElement.AttributeAsString("JobLastStatus", String.Empty);
			// The match ignores case, so DataEntryRequired in any casing counts as success.
			if (jobLastStatus.ToLowerInvariant() == "dataentryrequired")
			{
				return ActionStatus.Success;
			}

			return ActionStatus.Failure;
		}

		/// <summary>
		/// Returns the request xml without document passwords, for logging.
		/// </summary>
		private static string RemoveDocumentPassword(string xml)
		{
			try
			{
				XDocument doc = XDocument.Parse(xml);
				doc.Descendants().Attributes("DocumentPassword").Remove();
				return doc.ToString();
			}
			catch (Exception)
			{
				return String.Empty;
			}
		}
	}
}
