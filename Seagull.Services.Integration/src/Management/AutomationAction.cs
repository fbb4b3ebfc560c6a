/*
 * Plain data holder for one automation action as the management API returns it: its identity,
 * display text, error count, run status, type name and group and enabled flags.
 */
using System;
using System.Collections.Generic;

using Seagull.Framework;
using Seagull.Services.Integration.Contracts;
using Seagull.Services.Integration.Contracts.Management;

namespace Seagull.Services.Integration.Management
{
    public class AutomationAction
    {
        public AutomationAction()
        {
            // Starts with an empty list so that callers and the copy helpers can append counter
            // path names without a null check.
            PerformanceCounterPathNames = new List<string>();
        }

        public Guid GUID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int ErrorCountSinceStart { get; set; }
        public ActionStatus Status { get; set; }
        public List<string> PerformanceCounterPathNames { get; set; }
        public string TypeName { get; set; }
        public bool IsActionGroup { get; set; }
        public bool IsEnabled { get; set; }
    }
}
