/*
 * Wraps a BtXmlResult from a BarTender XML script run, copying its status and messages, then
 * parses the XML reply once in the constructor to decide whether the task succeeded. A timeout
 * adds an error message and skips parsing. For print preview, acceptance needs an
 * ExportPrintPreviewToImage element with no Message whose Id is 2622. For print, the job GUID is
 * read from the Print element. When the reply is accepted, a DataEntryResponse is built from it;
 * otherwise Status becomes Failure.
 */
using Seagull.Forms;
using Seagull.Services.PrintScheduler;
using Seagull.Web.BarTender.PrintPortal.DataEntry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace Seagull.Web.BarTender.PrintPortal
{
	public class XMLTaskResponse
	{
		public ActionStatus Status { get; set; }
		public Guid PrintJobGuid { get; private set; }

		public BtXmlResult Result { get; private set; }
		public TaskTypes TaskType { get; private set; }

		public List<ActionMessage> ActionMessages { get; private set; }
		public XDocument XMLResponse { get; private set; }
		public DataEntryResponse DataEntryResponse { get; private set; }

		private PrintData _printData;

		/// <summary>
		/// Initializes the task with a BTXMLResult.
		/// </summary>
		public XMLTaskResponse(TaskTypes taskType, BtXmlResult xmlResult, PrintData printData)
		{
			this.Result = xmlResult;
			TaskType = taskType;
			Status = xmlResult.Status;
			this._printData = printData;
			// Status and messages start from the result; ParseResponse may then change Status and
			// add to ActionMessages.
			ActionMessages = xmlResult.Messages;
			PrintJobGuid = Guid.Empty;
			XMLResponse = null;
			DataEntryResponse = null;
			if (xmlResult != null)
			{
				Log.Trace("XML request has been processed by BarTender. PrintSchedulerStatus: {0}. XML response: {1}", xmlResult.Status.ToString(), xmlResult.XmlResponse);
			}
			this.ParseResponse();
		}

		private void ParseResponse()
		{
			// On timeout, XMLResponse and DataEntryResponse stay null, and Status stays TimedOut.
			if (Status == ActionStatus.TimedOut)
			{
				ActionMessage timeoutMessage = new ActionMessage();
				timeoutMessage.Category = Properties.Resources.BarTenderPrintPortal;
				timeoutMessage.ID = 10000;
				timeoutMessage.Severity = ActionMessage.MessageSeverity.Error;
				timeoutMessage.Text = Properties.Resources.PrintJobTimedOutMessage;
				ActionMessages.Add(timeoutMessage);
				return;
			}

			try
			{
				this.XMLResponse = XDocument.Parse(this.Result.XmlResponse);

				// Ignore failures for print preview...
				bool isAcceptableFailure = false;
				// A reply root with no Command child leaves isAcceptableFailure false, which
				// forces Failure below.
				XElement commandElement = this.XMLResponse.Root.Elements("Command").FirstOrDefault();
				if (commandElement != null)
				{
					isAcceptableFailure = true;
					if (this.TaskType == TaskTypes.PrintPreview)
					{
						XElement exportPrintPreview = this.XMLResponse.Root.Descendants("ExportPrintPreviewToImage").FirstOrDefault();
						if (exportPrintPreview == null)
						{
							isAcceptableFailure = false;
						}
						else
						{
							// A Message with Id="2622" marks the preview as failed, while messages
							// without an Id attribute are ignored. Task types other than
							// PrintPreview and Print are accepted whenever Command exists.
							foreach (XElement element in exportPrintPreview.Elements("Message"))
							{
								XAttribute idAttribute = element.Attribute("Id");
								if (idAttribute != null)
								{
									if (idAttribute.Value == "2622")
									{
										isAcceptableFailure = false;
										break;
									}
								}
							}
						}
					}
					else if (this.TaskType == TaskTypes.Print)
					{
						XElement printElement = commandElement.Descendants("Print").FirstOrDefault();
						if (printElement != null)
						{
							// If the GUID attribute is missing, PrintJobGuid stays Guid.Empty.
							this.PrintJobGuid = printElement.AttributeAsGuid("GUID", Guid.Empty);
						}
					}
				}

				if (isAcceptableFailure)
				{
					this.DataEntryResponse = new DataEntryResponse(this.TaskType, this.XMLResponse, this._printData);
				}
				else
				{
					this.Status = ActionStatus.Failure;
				}
			}
			catch (Exception ex)
			{
				// Status is not changed here, so a reply that cannot be parsed keeps the status
				// copied from the result.
				Log.Exception(ex, "Failed to parse XML response");
				this.XMLResponse = null;
				this.DataEntryResponse = null;
			}
		}
	}
}
