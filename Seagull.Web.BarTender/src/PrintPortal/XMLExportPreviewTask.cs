/*
 * Builds a BarTender XML script that opens a document with its print setup and exports print
 * preview images to a folder, runs it synchronously through BtXmlAction, and wraps the result in
 * an XMLTaskResponse. The constructor fixes the export settings, and ExecuteRequest builds the
 * request with CreateXMLExportPreviewRequestString, logs it with DocumentPassword attributes
 * stripped, then runs it. On any non-success status it adds a generic error message and logs the
 * exception and the result messages by severity. CloseDocumentAfterCompletion and
 * TreatErrorMessagesAsFailures default to false and must be set before ExecuteRequest to take
 * effect.
 */
using Seagull.IO;
using Seagull.Services.PrintScheduler;
using Seagull.Web.BarTender.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml.Linq;

namespace Seagull.Web.BarTender.PrintPortal
{
	public class XMLExportPreviewTask
	{
		public bool TreatErrorMessagesAsFailures { get; set; }
		public bool CloseDocumentAfterCompletion { get; set; }
		public string PreviewFolderPath { get; private set; }
		public string FileNameTemplate { get; private set; }
		public string ImageFormatType { get; private set; }
		public int DPI { get; private set; }
		public Color BackgroundColor { get; private set; }

		private PrintData _printData;

		/// <summary>
		/// Initializes a new instance of the XMLExportPreviewTask class.
		/// </summary>
		public XMLExportPreviewTask(PrintData printData, string previewFolderPath, string filenameTemplate, string imageFormatType, int dpi, Color backgroundColor)
		{
			this._printData = printData;
			this.CloseDocumentAfterCompletion = false;
			this.TreatErrorMessagesAsFailures = false;
			this.DPI = dpi;

			this.PreviewFolderPath = previewFolderPath;
			this.FileNameTemplate = filenameTemplate;
			this.ImageFormatType = imageFormatType;
			this.BackgroundColor = backgroundColor;
		}

		public XMLTaskResponse ExecuteRequest()
		{
			BtXmlAction task = new BtXmlAction();

			Log.Trace("Creating xml print preview request...");
			task.XmlString = this.CreateXMLExportPreviewRequestString();
			// The request is logged through RemoveDocumentPassword so the password attribute on
			// Format does not reach the trace; if the XML cannot be re-parsed, an empty string is
			// logged instead.
			Log.Trace("XML Print preview request data: {0}", RemoveDocumentPassword(task.XmlString));
			// BtXmlAction is polled every 50 milliseconds while RunSynchronous waits.
			task.PollingSleepTime = new System.TimeSpan(0, 0, 0, 0, 50);
			task.CloseDocumentsAfterCompletion = this.CloseDocumentAfterCompletion;
			task.TreatErrorMessagesAsFailure = this.TreatErrorMessagesAsFailures;

			BtXmlResult result = task.RunSynchronous();
			// The response constructor parses the BarTender reply and can downgrade Status to
			// Failure, so the check below uses that adjusted status rather than result.Status
			// alone.
			XMLTaskResponse response = new XMLTaskResponse(TaskTypes.PrintPreview, result, this._printData);

			// Check for errors
			if (response.Status != ActionStatus.Success)
			{
				ActionMessage noOutputMessage = new ActionMessage();
				noOutputMessage.Category = Resources.BarTenderPrintPortal;
				noOutputMessage.ID = 10000;
				noOutputMessage.Severity = ActionMessage.MessageSeverity.Error;
				noOutputMessage.Text = Resources.PrintJobErrorMessage;
				response.ActionMessages.Add(noOutputMessage);
				if (result.Exception != null)
				{
					Log.Exception(result.Exception, "Failed to export print preview for document {0}", _printData.Filename);
				}
				// Only the Error, Information and Warning severities are logged; any other
				// severity is skipped.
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

			return response;
		}

		/// <summary>
		/// Creates the xml export print preview request.
		/// </summary>
		private string CreateXMLExportPreviewRequestString()
		{
			bool copies = _printData.SpecifyCopies;
			bool serialNumbers = _printData.SpecifySerialNumbers;
			// For a PDF source the printer name comes from GetDocumentsCurrentServerPrinterName
			// instead of the selected printer's server name.
			bool pdf = _printData.SelectedPrinter.Source.ToLowerInvariant() == "pdf";
			bool hasStartingPosition = _printData.HasSetStartingPosition;

			List<XElement> dataEntryControls = new List<XElement>();
			// Each submitted value becomes a DataEntryControl element with a Name attribute and a
			// Value child, placed under ExportPrintPreviewToImage; a null dictionary adds none.
			if (_printData.SubmittedDataEntryData.DataEntryValues != null)
			{
				XElement element;
				foreach (string key in _printData.SubmittedDataEntryData.DataEntryValues.Keys)
				{
					element = new XElement("DataEntryControl", new XAttribute("Name", key), new XElement("Value", _printData.SubmittedDataEntryData.DataEntryValues[key]));
					dataEntryControls.Add(element);
				}
			}

			// LINQ to XML skips null content, so an empty or null password leaves no
			// DocumentPassword attribute on Format.
			XAttribute documentPassword = (String.IsNullOrEmpty(_printData.DocumentPassword)) ? null : new XAttribute("DocumentPassword", _printData.DocumentPassword);

			// The optional StartingPosition, copies and serial elements are null when not
			// requested and are omitted. A DPI of 1 is sent as btResolutionPrinter, and every
			// other value is sent as its number. Because ReturnImageInResponse is false, the
			// images are only written to the folder, and MaxPages caps how many are written.
			XDocument doc = new XDocument(
				new XElement("XMLScript",
					new XAttribute("Version", "2.0"),
					new XAttribute("Interactive", true),
					new XAttribute("ID", this._printData.SubmittedDataEntryData.DocumentID),
					new XElement("Command",
						new XElement("FormatSetup",
							new XElement("Format", documentPassword, this._printData.Filename),
							new XElement("PrintSetup",
								new XElement("Printer", pdf ? this._printData.GetDocumentsCurrentServerPrinterName() : this._printData.SelectedPrinter.ServerPrinterName),
													 hasStartingPosition			  ?	new XElement("StartingPosition", this._printData.StartingPosition) : null,
													 copies						      ?	new XElement("IdenticalCopiesOfLabel", this._printData.Copies) : null,
													 serialNumbers				      ?	new XElement("NumberSerializedLabels", this._printData.SerialNumbers) : null
							)
						)
					),
					new XElement("ExportPrintPreviewToImage",
						new XAttribute("ReturnImageInResponse", false),
						new XElement("Folder", this.PreviewFolderPath),
						new XElement("FileNameTemplate", this.FileNameTemplate),
						new XElement("ImageFormatType", this.ImageFormatType),
						new XElement("Colors", "btColors24Bit"),
						new XElement("DPI", (this.DPI == 1) ? "btResolutionPrinter" : this.DPI.ToString()),
						new XElement("Overwrite", true),
						new XElement("IncludeMargins", true),
						new XElement("IncludeBorder", false),
						new XElement("BackgroundColor", this.ColorToBGR(this.BackgroundColor)),
						new XElement("MaxPages", this._printData.AdminSettings.MaxNumberOfPrintPreviewImages),
						dataEntryControls
					)
				)
			);

			// Saving to a StringWriter writes a utf-16 encoding declaration into the returned
			// string.
			StringWriter stringWriter = new StringWriter();
			doc.Save(stringWriter);
			return stringWriter.ToString();
		}

		/// <summary>
		/// Packs the color into the 0x00BBGGRR layout and ignores alpha. For example, R=255, G=128,
		/// B=0 gives 255 | (128 &lt;&lt; 8) = 33023, which is 0x0080FF.
		/// </summary>
		private int ColorToBGR(Color color)
		{
			int bgrColor = (int)color.R;
			bgrColor |= ((int)color.G) << 8;
			bgrColor |= ((int)color.B) << 16;
			return bgrColor;
		}

		/// <summary>
		/// Returns the request xml without document passwords, for logging.
		/// </summary>
		private static string RemoveDocumentPassword(string xml)
		{
			// Removes DocumentPassword attributes on every element. Any parse failure returns an
			// empty string, so the unredacted XML is never returned.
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
