/*
 * Builds the result a print portal preview request returns: success, data-entry details, the
 * preview image folder and count, and the task's messages as a JSON array. Failure messages yield
 * an unsuccessful result. A task response has its messages filtered by the admin message setting.
 * Each kept message becomes a PrintPortalPrintMessage client value, and the list is reversed
 * before serializing so the last message comes first.
 */
using Seagull.Repository;
using Seagull.Services.PrintScheduler;
using Seagull.Web.BarTender.Database;
using Seagull.Web.BarTender.PrintPortal.DataEntry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using System.Web.Script.Serialization;

namespace Seagull.Web.BarTender.PrintPortal
{
    public class PrintPreviewResponse
    {
        public bool Success { get; private set; }
        public bool DataEntryRequired { get; private set; }
        public DataEntryResponse DataEntryResponse { get; private set; }
        public string JSONMessages { get; private set; }
        public string PrintPreviewFolder { get; private set; }
        public int NumberOfImages { get; private set; }

        /// <summary>
        /// An empty result is unsuccessful, has no images, and its JSON message text is an empty
        /// string rather than an empty array.
        /// </summary>
        public PrintPreviewResponse()
        {
            NumberOfImages = 0;
            Success = false;
            JSONMessages = string.Empty;
            PrintPreviewFolder = string.Empty;
            DataEntryRequired = false;
            DataEntryResponse = null;
        }

        /// <summary>
        /// Every failure message is kept, with no severity filtering.
        /// </summary>
        public PrintPreviewResponse(List<ActionMessage> failureMessages)
        {
            NumberOfImages = 0;
            Success = false;
            PrintPreviewFolder = string.Empty;
            DataEntryRequired = false;
            DataEntryResponse = null;

            List<Object> clientValues = new List<Object>();

            foreach (ActionMessage printMessage in failureMessages)
            {
                PrintPortalPrintMessage ppMessage = new PrintPortalPrintMessage(printMessage);

                clientValues.Add(ppMessage.ClientValue);
            }

            clientValues.Reverse();
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            JSONMessages = serializer.Serialize(clientValues);
        }

        public PrintPreviewResponse(XMLExportPreviewTask exportPreviewTask, XMLTaskResponse taskResponse, int numberOfImages, string printPreviewFolder, AdminSettings adminSettings)
        {
            // The image count and folder are stored as passed, without checks.
            NumberOfImages = numberOfImages;
            PrintPreviewFolder = printPreviewFolder;
            DataEntryResponse = taskResponse.DataEntryResponse;
            // A null DataEntryResponse means no data entry is required.
            DataEntryRequired = taskResponse.DataEntryResponse == null ? false : taskResponse.DataEntryResponse.DataEntryRequired;
            // Success needs a successful status and something to show. For example, a successful
            // task with numberOfImages 0 and no data entry still gives Success false.
            Success = (taskResponse.Status == ActionStatus.Successful) && (DataEntryRequired || numberOfImages > 0);

            List<Object> clientValues = new List<Object>();

            foreach (ActionMessage printMessage in taskResponse.ActionMessages)
            {
                // Info messages pass only under ErrorsWarningsAndInfo, and warnings are dropped
                // only under ErrorsOnly. Errors and any other severity are always kept.
                if (printMessage.Severity == ActionMessage.MessageSeverity.Info)
                {
                    if (adminSettings.PrintMessagesToShow != PrintMessagesType.ErrorsWarningsAndInfo)
                        continue;
                }
                else if (printMessage.Severity == ActionMessage.MessageSeverity.Warning)
                {
                    if (adminSettings.PrintMessagesToShow == PrintMessagesType.ErrorsOnly)
                        continue;
                }

                PrintPortalPrintMessage ppMessage = new PrintPortalPrintMessage(printMessage);

                clientValues.Add(ppMessage.ClientValue);
            }

            clientValues.Reverse();
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            JSONMessages = serializer.Serialize(clientValues);
        }
    }
}
