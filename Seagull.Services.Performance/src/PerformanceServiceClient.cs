/*
 * A typed client for the performance service contract, built on WcfClientBase. One constructor
 * uses a named client endpoint from configuration, and the other builds a net.tcp address from a
 * server, port, service name and optional instance name. Both request identification-level
 * impersonation. Each operation forwards its request unchanged to Channel and returns the reply.
 */
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Seagull.Framework.Services.Client;
using Seagull.Services.Performance.Contracts;

namespace Seagull.Services.Performance
{
    public class PerformanceServiceClient : WcfClientBase<IPerformanceService>, IPerformanceService
    {
        public PerformanceServiceClient(string endPointConfigurationName)
            : base(endPointConfigurationName, (EndpointAddress)null, TokenImpersonationLevel.Identification)
        {
        }

        public PerformanceServiceClient(string serverName, int portNumber, string serviceName, string serviceInstanceName)
            : base(new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}{3}/Performance"
                                                    , serverName
                                                    , portNumber
                                                    , serviceName
                                                    , string.IsNullOrWhiteSpace(serviceInstanceName) ? "" : "/" + serviceInstanceName))
                   , (Binding)null
                   , TokenImpersonationLevel.Identification)
        {
        }

        public PerformanceResponse GetPerformanceCounterValues(PerformanceRequest request)
        {
            return Channel.GetPerformanceCounterValues(request);
        }

        public PerformanceDataSetResponse GetPerformanceCounterDataSetLastRecord(PerformanceDataSetRequest request)
        {
            return Channel.GetPerformanceCounterDataSetLastRecord(request);
        }

        public PerformanceDataSetResponse GetPerformanceCounterDataSet(PerformanceDataSetRequest request)
        {
            return Channel.GetPerformanceCounterDataSet(request);
        }

        public PerformanceDataSetResponse GetDataSetRecordsSinceTimeStamp(PerformanceDataSetRequest request)
        {
            return Channel.GetDataSetRecordsSinceTimeStamp(request);
        }

        public PerformanceDataSetResponse GetDataSetRecordsSinceOccurrence(PerformanceDataSetRequest request)
        {
            return Channel.GetDataSetRecordsSinceOccurrence(request);
        }

        public bool Ping()
        {
            return Channel.Ping();
        }
    }
}
