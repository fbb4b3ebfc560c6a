using System;
using System.Collections.Generic;
using Seagull.Services.PrintScheduler.Contracts;

namespace Seagull.Services.PrintScheduler
{
    /// <summary>
    /// The state of an action run on the print scheduler. Complete has the other names Success, Successful and
    /// ActionSucceeded, Error the name Failure, Cancelled the name Canceled. Timeout is the service's task timing out;
    /// TimedOut is a wait for the result running out.
    /// </summary>
    public enum ActionStatus
    {
        Pending,
        Running,
        Complete,
        Success = Complete,
        Successful = Complete,
        ActionSucceeded = Complete,
        Skipped,
        Warning,
        Error,
        Failure = Error,
        Cancelled,
        Canceled = Cancelled,
        Timeout,
        TimedOut,
    }

    /// <summary>A message of the label engine or of the print scheduler about an action.</summary>
    public class ActionMessage
    {
        public enum MessageSeverity
        {
            Information = 0,
            Info = Information,
            Warning = 1,
            Error = 2,
        }

        public string Category { get; set; }

        public int ID { get; set; }

        public MessageSeverity Severity { get; set; }

        public string Text { get; set; }
    }

    /// <summary>A failure of an action reported by the print scheduler or the label engine.</summary>
    public class ActionException : Exception
    {
        /// <summary>The label engine's error codes, values as the service's.</summary>
        public enum PrintEngineExceptionErrorCode
        {
            WrongEdition = 0,
            NotStarted = 1,
            NotAssosciatedWithPrintEngine = 2,
            FailedStart = 3,
            AccessDenied = 4,
            LicenseCannotBeVerified = 5,
            Unresponsive = 6,
            DocumentPasswordRequired = 7,
            IncorrectDocumentPassword = 8,
            FileNotFound = 9,
            DecryptionKeyNotFound = 10,
            NewerDocumentVersion = 11,
            Unknown = 999,
        }

        public ActionException(string message)
            : this(message, PrintEngineExceptionErrorCode.Unknown)
        {
        }

        public ActionException(string message, PrintEngineExceptionErrorCode errorCode)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public PrintEngineExceptionErrorCode ErrorCode { get; private set; }
    }

    /// <summary>What an action run on the print scheduler gives back.</summary>
    public class PrintSchedulerResults
    {
        public PrintSchedulerResults()
        {
            Status = ActionStatus.Pending;
            Messages = new List<ActionMessage>();
        }

        public ActionStatus Status { get; set; }

        public List<ActionMessage> Messages { get; private set; }

        public Exception Exception { get; set; }

        /// <summary>
        /// Takes the status and messages of the service's task, and the error of its response as an ActionException
        /// and as a message in the "PrintAction" category, the one the integration actions raise as their error.
        /// </summary>
        internal void Fill(PrintSchedulerResponse response, PrintSchedulerTask task)
        {
            if (task != null)
            {
                Status = ToActionStatus(task.PrintStatus);
                foreach (PrintSchedulerTaskMessage message in task.Response)
                {
                    Messages.Add(new ActionMessage { Category = message.Category, ID = message.ID, Severity = (ActionMessage.MessageSeverity)message.Severity, Text = message.Text });
                }
            }
            else
            {
                Status = ActionStatus.Error;
            }
            if (!string.IsNullOrEmpty(response.ExceptionMessage))
            {
                Exception = new ActionException(response.ExceptionMessage, response.PrintEngineExceptionErrorCode.HasValue
                    ? (ActionException.PrintEngineExceptionErrorCode)response.PrintEngineExceptionErrorCode.Value
                    : ActionException.PrintEngineExceptionErrorCode.Unknown);
                Messages.Add(new ActionMessage { Category = "PrintAction", Severity = ActionMessage.MessageSeverity.Error, Text = response.ExceptionMessage });
            }
        }

        internal static ActionStatus ToActionStatus(PrintSchedulerTaskStatus status)
        {
            switch (status)
            {
                case PrintSchedulerTaskStatus.Started:
                    return ActionStatus.Running;
                case PrintSchedulerTaskStatus.Success:
                case PrintSchedulerTaskStatus.Complete:
                    return ActionStatus.Complete;
                case PrintSchedulerTaskStatus.Failure:
                case PrintSchedulerTaskStatus.Failed:
                case PrintSchedulerTaskStatus.Error:
                    return ActionStatus.Error;
                case PrintSchedulerTaskStatus.Aborted:
                    return ActionStatus.Cancelled;
                case PrintSchedulerTaskStatus.Timeout:
                    return ActionStatus.Timeout;
                default:
                    return ActionStatus.Pending;
            }
        }
    }

    public class BtXmlResult : PrintSchedulerResults
    {
        /// <summary>The label engine's XML response to the script.</summary>
        public string XmlResponse { get; set; }
    }

    public class QueryDocumentResult : PrintSchedulerResults
    {
        public QueryDocumentResult()
        {
            Parameters = new Dictionary<string, object>();
        }

        /// <summary>The value of each requested property, by its path.</summary>
        public Dictionary<string, object> Parameters { get; set; }
    }

    public class ExportDocumentToImageResult : PrintSchedulerResults
    {
    }
}
