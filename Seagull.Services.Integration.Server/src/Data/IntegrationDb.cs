using System.Collections.Generic;
using Seagull.Framework.Extensions;

namespace Seagull.Services.Integration.Server.Data
{
    /// <summary>
    /// The integration server's data: the service settings the management service reads and saves.
    /// </summary>
    public class IntegrationDb
    {
        private readonly ServiceSettings _settings = new ServiceSettings();

        public ServiceSettings Settings
        {
            get { return _settings; }
        }

        /// <summary>
        /// Returns the field of the key converted to T, or default(T) on a missing key or failed
        /// conversion.
        /// </summary>
        public static T ConvertField<T>(string key, Dictionary<string, string> fields)
        {
            var retValue = default(T);
            try
            {
                retValue = fields[key].ChangeType<T>();
            }
            catch {}
            return retValue;
        }

        /// <summary>
        /// The settings of the service's ServiceSettings contract.
        /// </summary>
        public class ServiceSettings
        {
            public string Stub { get; set; }
        }
    }
}
