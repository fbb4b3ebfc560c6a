using System;
using System.Collections.Generic;
using Seagull.BtSystem.Support;

namespace Maestro.Shared
{
    /// <summary>
    /// Texts the program shows for values the services report.
    /// </summary>
    public static class Formatting
    {
        // Job status flags as the print spooler reports them (JOB_STATUS_*), in the order they are named.
        private static readonly KeyValuePair<int, string>[] JobStatusNames =
        {
            new KeyValuePair<int, string>(0x0001, "Paused"),
            new KeyValuePair<int, string>(0x0002, "Error"),
            new KeyValuePair<int, string>(0x0004, "Deleting"),
            new KeyValuePair<int, string>(0x0008, "Spooling"),
            new KeyValuePair<int, string>(0x0010, "Printing"),
            new KeyValuePair<int, string>(0x0020, "Offline"),
            new KeyValuePair<int, string>(0x0040, "Paper Out"),
            new KeyValuePair<int, string>(0x0080, "Printed"),
            new KeyValuePair<int, string>(0x0100, "Deleted"),
            new KeyValuePair<int, string>(0x0200, "Blocked"),
            new KeyValuePair<int, string>(0x0400, "User Intervention"),
            new KeyValuePair<int, string>(0x0800, "Restarting"),
            new KeyValuePair<int, string>(0x1000, "Complete"),
        };

        /// <summary>
        /// The names of the set flags, joined ("Printing, Paper Out"); no flag set reads "Queued".
        /// </summary>
        public static string GetJobStatusText(int statusFlags)
        {
            List<string> names = new List<string>();
            foreach (KeyValuePair<int, string> status in JobStatusNames)
                if ((statusFlags & status.Key) != 0)
                    names.Add(status.Value);
            return names.Count == 0 ? "Queued" : string.Join(", ", names.ToArray());
        }

        /// <summary>
        /// The text of an event severity (the router's Error, Warning, Information).
        /// </summary>
        public static string Severity(string severity)
        {
            switch (severity)
            {
                case "Error":
                    return "Error";
                case "Warning":
                    return "Warning";
                default:
                    return "Information";
            }
        }
    }
}

namespace BusinessLogic.Shared
{
    /// <summary>
    /// The program's panes that only some editions include. They follow the installed edition as
    /// Seagull.Security.Licensing reads it; nothing else grants them.
    /// </summary>
    public static class Licensing
    {
        public enum MaestroFeature
        {
            Inventory,
            PrintersPane,
            RecentJobsPane
        }

        public static bool IsFeatureLicensed(MaestroFeature feature)
        {
            return Seagull.Security.Licensing.Edition == BtEdition.EnterpriseAutomationEdition;
        }
    }
}
