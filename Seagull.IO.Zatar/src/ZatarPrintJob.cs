/*
 * Converts Zatar print responses into status records that pair a print job GUID with an event
 * code, final and error flags, and a resource message for the user. One constructor maps the raw
 * status text to one of four known codes. The other builds an unknown-state record that counts as
 * a final error. ZatarPrintResponse carries a success flag together with the most recent such
 * status.
 */
using System;
using System.Globalization;
using Seagull.IO.Zatar.Parsing;

namespace Seagull.IO.Zatar
{
    public class ZatarPrintResponse
    {
        public bool Success { get; set; }
        public ZatarPrintJobStatus LastJobStatus { get; set; }
    }

    public class ZatarPrintJobStatus : IEquatable<ZatarPrintJobStatus>
    {
        public Guid BarTenderPrintJobGuid { get; set; }
        public string ZatarPrintJobID { get; set; }
        public long SystemDatabaseTimestamp { get; set; }
        public string SystemDatabaseEventCode { get; set; }
        public bool IsFinalEvent { get; set; }
        public bool IsError { get; set; }
        public string UserMessage { get; set; }

        public ZatarPrintJobStatus(RawZatarPrintResponse rawPrintResponse, Guid printJobGuid)
        {
            BarTenderPrintJobGuid = printJobGuid;
            // The ID is the text after the last slash, so "jobs/42" gives "42"; an href with no
            // slash gives -1 + 1 = 0 and keeps the whole string.
            ZatarPrintJobID = rawPrintResponse.href != null ? rawPrintResponse.href.Substring(rawPrintResponse.href.LastIndexOf("/") + 1) : string.Empty;

            DateTime lastUpdatedTime;
            // AdjustToUniversal converts a parsed time carrying an offset to UTC before its ticks
            // are stored; a null, empty or unreadable value falls back to the current UTC time.
            if (!DateTime.TryParse(rawPrintResponse.lastUpdatedTime, CultureInfo.CurrentCulture, DateTimeStyles.AdjustToUniversal, out lastUpdatedTime))
            {
                lastUpdatedTime = DateTime.UtcNow;
            }
            SystemDatabaseTimestamp = lastUpdatedTime.Ticks;

            // Status must be non-null because ToLowerInvariant is called on it directly; lowering
            // it makes the match case-insensitive, so "Completed" maps to SENT.
            switch (rawPrintResponse.status.ToLowerInvariant())
            {
                case "pending":
                    SystemDatabaseEventCode = "SPOO";
                    IsFinalEvent = false;
                    IsError = false;
                    UserMessage = Seagull.IO.Zatar.Properties.Resources.ZatarPrintStatusPendingMessage;
                    break;

                case "processing":
                    SystemDatabaseEventCode = "STAR";
                    IsFinalEvent = false;
                    IsError = false;
                    UserMessage = Seagull.IO.Zatar.Properties.Resources.ZatarPrintStatusProcessingMessage;
                    break;

                case "completed":
                    SystemDatabaseEventCode = "SENT";
                    IsFinalEvent = true;
                    IsError = false;
                    UserMessage = Seagull.IO.Zatar.Properties.Resources.ZatarPrintStatusCompletedMessage;
                    break;

                case "failed":
                    SystemDatabaseEventCode = "ERRO";
                    IsFinalEvent = true;
                    IsError = true;
                    UserMessage = Seagull.IO.Zatar.Properties.Resources.ZatarPrintStatusFailedMessage;
                    break;

                default:
                    // An unrecognized status is marked as an error, but the event code and message
                    // stay null and IsFinalEvent stays false.
                    IsError = true;
                    Log.Error("Unrecognized Zatar print job status {0}", rawPrintResponse.status);
                    break;
            }
        }

        public ZatarPrintJobStatus(Guid printJobGuid, string zatarPrintJobID)
        {
            BarTenderPrintJobGuid = printJobGuid;
            ZatarPrintJobID = zatarPrintJobID;
            // Nothing is parsed here, so the timestamp is the moment of construction.
            SystemDatabaseTimestamp = DateTime.UtcNow.Ticks;
            SystemDatabaseEventCode = "UNKO";
            IsFinalEvent = true;
            IsError = true;
            UserMessage = Seagull.IO.Zatar.Properties.Resources.ZatarPrintStatusUnknownMessage;
        }

        public bool Equals(ZatarPrintJobStatus other)
        {
            // Equality looks only at the event code, so statuses of different jobs or times with
            // the same code compare equal, and two statuses with null codes are equal too.
            return (other != null) && (other.SystemDatabaseEventCode == this.SystemDatabaseEventCode);
        }
    }
}
