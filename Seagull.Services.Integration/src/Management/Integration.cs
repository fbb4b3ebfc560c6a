/*
 * An AutomationAction that also carries its integration file's GUID.
 */
using System;

namespace Seagull.Services.Integration.Management
{
    public class Integration : AutomationAction
    {
        public Guid IntegrationFileGUID { get; set; }
    }
}
