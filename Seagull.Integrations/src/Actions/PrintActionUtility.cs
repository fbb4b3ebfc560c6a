using System.Collections.Generic;
using Seagull.Services.PrintScheduler;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// Sets the output variables the print actions share: PrintJobStatus and PrintJobMessages.
    /// </summary>
    internal static class PrintActionUtility
    {
        public static void SetResultStatus(ActionContext actionContext, PrintActionResult result)
        {
            actionContext.Variables.PrintJobStatus = result;
        }

        public static void AddResultResponseMessage(ActionContext actionContext, PrintMessage message)
        {
            VariableDictionary variables = actionContext.Variables;
            var messages = (variables.Contains("PrintJobMessages") ? variables["PrintJobMessages"] : null) as List<PrintMessage>;
            if (messages == null)
            {
                messages = new List<PrintMessage>();
                variables["PrintJobMessages"] = messages;
            }
            messages.Add(message);
        }

        /// <summary>The print action's result for the print scheduler's status of the job.</summary>
        public static PrintActionResult GetPrintActionResultFromStatus(ActionStatus status)
        {
            switch (status)
            {
                case ActionStatus.Pending:
                    return PrintActionResult.Submitted;
                case ActionStatus.Running:
                    return PrintActionResult.Printing;
                case ActionStatus.Complete:
                case ActionStatus.Warning:
                case ActionStatus.Skipped:
                    return PrintActionResult.Success;
                case ActionStatus.Cancelled:
                    return PrintActionResult.Canceled;
                case ActionStatus.Timeout:
                case ActionStatus.TimedOut:
                    return PrintActionResult.Timeout;
                default:
                    return PrintActionResult.Failure;
            }
        }
    }
}
