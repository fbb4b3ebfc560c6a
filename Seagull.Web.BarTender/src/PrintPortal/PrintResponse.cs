using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using System.Web.Script.Serialization;
using System.IO;
using Seagull.Repository;
using Seagull.Web.BarTender.Database;
using Seagull.Web.BarTender.Printing;
using Seagull.Web.BarTender.Librarian;
using Seagull.Web.BarTender.PrintPortal.DataEntry;
using Seagull.Services.PrintScheduler;

namespace Seagull.Web.BarTender.PrintPortal
{
    /// <summary>
    /// Response to a print request for a server, client, PDF or Zatar print, holding the job GUID,
    /// the data entry state and the print messages sent back as JSON.
    /// </summary>
    public class PrintResponse
    {
        public bool Success { get; private set; }
        public Guid PrintJobGuid { get; private set; }
        public bool DataEntryRequired { get; private set; }
        public DataEntryResponse DataEntryResponse { get; private set; }
        public string ClientPrintCode { get; set; }
        public string PDFPath { get; set; }
        public Guid PDFLinkID { get; set; }
        public PrintTypes PrintType { get; set; }
        public AdminSettings AdminSettings { get; set; }
        public string ZatarPrintJobStatusTrackingID { get; set; }
        public string ZatarPrintJobInitialStatusMessage { get; set; }
        public bool ZatarPrintJobInitialStatusIsError { get; set; }

        private List<ActionMessage> _printMessages = new List<ActionMessage>();

        /// <summary>
        /// Rebuilt on every read, so messages added or prepended later still show. The list is
        /// reversed before serializing, so the last message comes first.
        /// </summary>
        public string JSONMessages
        {
            get
            {
                List<Object> clientValues = new List<Object>();

                foreach (ActionMessage printMessage in _printMessages)
                {
                    PrintPortalPrintMessage ppMessage = new PrintPortalPrintMessage(printMessage);

                    clientValues.Add(ppMessage.ClientValue);
                }

                clientValues.Reverse();
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                return serializer.Serialize(clientValues);
            }
        }

        public enum PrintTypes
        {
            Server,
            Client,
            PDF,
            Zatar
        };

        public PrintResponse()
        {
            Success = false;
            PrintJobGuid = Guid.Empty;
            DataEntryResponse = null;
            DataEntryRequired = false;
            ClientPrintCode = string.Empty;
            ZatarPrintJobStatusTrackingID = string.Empty;
            ZatarPrintJobInitialStatusMessage = string.Empty;
            ZatarPrintJobInitialStatusIsError = false;
            PrintType = PrintTypes.Server;
        }

        public PrintResponse(List<ActionMessage> failureMessages)
        {
            Success = false;
            ClientPrintCode = string.Empty;
            DataEntryResponse = null;
            DataEntryRequired = false;
            ZatarPrintJobStatusTrackingID = string.Empty;
            ZatarPrintJobInitialStatusMessage = string.Empty;
            ZatarPrintJobInitialStatusIsError = false;
            PrintType = PrintTypes.Server;

            // The caller's list is kept by reference, not copied, so later AppendMessage or
            // PrependMessage calls change that list too.
            _printMessages = failureMessages;
        }

        /// <summary>
        /// Enables the return of a general error message without the need to create an ActionMessage object.
        /// </summary>
        /// <param name="errorMessage"></param>
        public PrintResponse(string errorMessage)
        {
            Success = false;
            ClientPrintCode = string.Empty;
            DataEntryResponse = null;
            DataEntryRequired = false;
            ZatarPrintJobStatusTrackingID = string.Empty;
            ZatarPrintJobInitialStatusMessage = string.Empty;
            ZatarPrintJobInitialStatusIsError = false;
            PrintType = PrintTypes.Server;

            ActionMessage generalErrorMessage = new ActionMessage();
            generalErrorMessage.Category = Seagull.Web.BarTender.Properties.Resources.BarTenderPrintPortal;
            // 10000 is the fixed ID given to every general portal error built from a plain string.
            generalErrorMessage.ID = 10000;
            generalErrorMessage.Severity = ActionMessage.MessageSeverity.Error;
            generalErrorMessage.Text = errorMessage;
            _printMessages.Add(generalErrorMessage);
        }

        public PrintResponse(XmlPrintTask printTask, XMLTaskResponse taskResponse, PrintTypes printType, AdminSettings adminSettings)
        {
            // An empty list is passed so Initialize always has a list to walk.
            Initialize(printTask, taskResponse, printType, new List<ActionMessage>(), adminSettings);
        }

        public PrintResponse(XmlPrintTask printTask, XMLTaskResponse taskResponse, PrintTypes printType, List<ActionMessage> additionalMessages, AdminSettings adminSettings)
        {
            Initialize(printTask, taskResponse, printType, additionalMessages, adminSettings);
        }

        public void AppendMessage(ActionMessage message)
        {
            _printMessages.Add(message);
        }

        public void PrependMessage(ActionMessage message)
        {
            // The message goes to the front of the list; after the reversal in JSONMessages it is
            // the last one the client sees.
            _printMessages.Insert(0, message);
        }

        private void Initialize(XmlPrintTask printTask, XMLTaskResponse taskResponse, PrintTypes printType, List<ActionMessage> additionalMessages, AdminSettings adminSettings)
        {
            this.AdminSettings = adminSettings;
            PrintType = printType;
            // Success follows only the task status here, so a successful task that needs data
            // entry is still reported as a success.
            Success = (taskResponse.Status == ActionStatus.Successful);
            PrintJobGuid = taskResponse.PrintJobGuid;

            DataEntryResponse = taskResponse.DataEntryResponse;
            DataEntryRequired = taskResponse.DataEntryResponse == null ? false : taskResponse.DataEntryResponse.DataEntryRequired;

            // This is necessary so that when the user first gets back the data entry response, the document ID is already set.  That means that if they
            // submit the data entry as soon as it is returned (without waiting for it to be rendered), we're fine.  We don't want to be polling for
            // either the preview or data at this point, so it's fine to set it now.  The dataentry method will poll for the druck to be ready.  If
            // the user submits dat entry without it being ready, we'll get a "druck doesn't exist" and tell them that the data was accepted (but not printed).
            if (DataEntryRequired && DataEntryResponse != null)
                DataEntryResponse.DocumentID = Guid.NewGuid();

            // Only client and Zatar prints return a client print code; server and PDF prints leave
            // it unset.
            if (PrintType == PrintTypes.Client || PrintType == PrintTypes.Zatar)
                ClientPrintCode = printTask.ClientPrintCode;

            int webConnectMsgCount = 0;

            foreach (ActionMessage printMessage in taskResponse.ActionMessages)
            {
                // Do not return the Printed To File message in thise context. This message is returned regardless of what printer is being used.
                // It would be confusing to the user and it would require removal by all other implementacation that come to rely upon this Portal
                // If sent in this context, only send it once.
                if (printMessage.ID == 1750)
                {
                    // Message 1750 skips the severity filter. It is dropped for every print type
                    // except Server, and for Server only its first instance is kept.
                    if (PrintType != PrintTypes.Server)
                        continue;
                    if (++webConnectMsgCount > 1)
                        continue;
                }
                else
                {
                    // Same severity filter as the preview response: info needs the errors,
                    // warnings and info setting, and warnings are dropped only under errors only.
                    if (printMessage.Severity == ActionMessage.MessageSeverity.Info && AdminSettings.PrintMessagesToShow != PrintMessagesType.ErrorsWarningsAndInfo)
                        continue;
                    if (printMessage.Severity == ActionMessage.MessageSeverity.Warning && AdminSettings.PrintMessagesToShow == PrintMessagesType.ErrorsOnly)
                        continue;
                }

                _printMessages.Add(printMessage);
            }

            // Additional messages are appended after the task messages and skip the severity
            // filter.
            foreach (ActionMessage aMessage in additionalMessages)
                _printMessages.Add(aMessage);
        }
    }
}
