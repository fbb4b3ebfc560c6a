using System;
using System.Collections.Generic;
using Seagull.Framework.Extensions;
using Seagull.Framework.Services;

namespace Seagull.IntegrationUI.Management.Models
{
    /// <summary>
    /// Where an integration service instance is reached, and which of its integration files are shown
    /// (all when the filter list is empty).
    /// </summary>
    public class IntegrationServiceConnectionInfo
    {
        public IntegrationServiceConnectionInfo()
        {
            Address = AppConfigExtensions.Get("ServiceSettings.DefaultServerName", "localhost");
            ServicePort = AppConfigExtensions.Get("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);
            ServiceInstanceName = AppConfigExtensions.Get("ServiceSettings.DefaultInstanceName", "Service");
            IntegrationFileFilterList = new List<Guid>();
        }

        public string Address { get; set; }

        public int ServicePort { get; set; }

        public string ServiceInstanceName { get; set; }

        public List<Guid> IntegrationFileFilterList { get; set; }

        public override string ToString()
        {
            return string.Format("{0}:{1}/{2}", Address, ServicePort, ServiceInstanceName);
        }
    }
}
