/*
 * Queries a remote performance-counter service for counter data records and for liveness, and
 * turns the contract records it receives into PerformanceDataRecord objects. Derived classes
 * choose where to connect through the public properties. Setting EndPointConfigurationName to a
 * name found among the client endpoints for the performance contract selects
 * endpoint-configuration mode and loads that endpoint's host and port. A usable value for Server,
 * Port, ServiceName or ServiceInstanceName selects explicit mode instead. Every query builds a
 * fresh client in whichever mode the last assignment chose, sends one request, rethrows any
 * exception carried in the response and disposes the client.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using Seagull.Services.Performance.Contracts;

namespace Seagull.Services.Performance
{
    public abstract class PerformanceService
    {
        /// <summary>
        /// Chooses between the named endpoint and the explicit settings. Whichever property was
        /// assigned last decides, so the order of assignments in a constructor matters.
        /// </summary>
        private bool _useEndPointConfiguration;
		private string _endPointConfigurationName = string.Empty;

		protected string _serverName;
		protected string _serviceName;
		protected int _portNumber;
		private string _serviceInstanceName;

		public string Server
		{
			get { return _serverName; }
			set
			{
				// A blank value keeps the old server name but still switches to
				// endpoint-configuration mode. A later valid Port, ServiceName or
				// ServiceInstanceName switches back to explicit mode.
				if (!String.IsNullOrWhiteSpace(value))
				{
					_serverName = value;
					_useEndPointConfiguration = false;
				}
				else
				{
					_useEndPointConfiguration = true;
				}
			}
		}

		public int Port
		{
			get { return _portNumber; }
			set
			{
				// A zero or negative port leaves the stored port unchanged and selects
				// endpoint-configuration mode.
				if (value > 0)
				{
					_portNumber = value;
					_useEndPointConfiguration = false;
				}
				else
				{
					_useEndPointConfiguration = true;
				}
			}
		}

		public string ServiceName
		{
			get { return _serviceName; }
			set
			{
				if (!String.IsNullOrWhiteSpace(value))
				{
					_serviceName = value;
					_useEndPointConfiguration = false;
				}
				else
				{
					_useEndPointConfiguration = true;
				}
			}
		}

		public string ServiceInstanceName
		{
			get { return _serviceInstanceName; }
			set
			{
				if (!String.IsNullOrWhiteSpace(value))
				{
					_serviceInstanceName = value;
					_useEndPointConfiguration = false;
				}
				else
				{
					_useEndPointConfiguration = true;
				}
			}
		}

		public string EndPointConfigurationName
		{
			get { return _endPointConfigurationName;}
			set
			{
				// An unmatched name is ignored entirely, so neither the stored name nor the mode
				// changes. A derived constructor can then check UsingEndPointConfiguration and
				// fall back to explicit settings.
				if (FindEndPointConfiguration(value))
				{
					_endPointConfigurationName = value;
					_useEndPointConfiguration = true;
				}
			}
		}
		protected bool FindEndPointConfiguration(string value)
		{
			if (String.IsNullOrWhiteSpace(value))
			{
				return false;
			}

			// Reads the client endpoints from the application configuration. If the section is
			// missing, no name can match.
			var section = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");

			if (section != null)
			{
				foreach (ChannelEndpointElement endPoint in section.Endpoints)
				{
					// Only endpoints for the performance contract count, and the first one whose
					// name matches wins. Its address host and port overwrite the stored server and
					// port before the setter stores the name.
					if (String.Equals("Seagull.Services.Performance.Contracts.IPerformanceService",endPoint.Contract) && String.Equals(endPoint.Name, value, StringComparison.CurrentCulture))
					{
						_serverName = endPoint.Address.Host;
						_portNumber = endPoint.Address.Port;
						return true;
					}
				}
			}
			return false;
		}


		protected bool UsingEndPointConfiguration
		{
			get { return _useEndPointConfiguration; }
		}

        public PerformanceDataRecord GetDataSetCounterLastRecord(string counterName)
        {
            if (string.IsNullOrEmpty(counterName))
            {
                throw new ArgumentException("Counter name cannot be empty or null");
            }


            using (var fetcher = GetPerformanceServiceClient())
            {
                var datasetrequest = new PerformanceDataSetRequest()
                {
                    CounterName = counterName
                };

                var response = fetcher.GetPerformanceCounterDataSetLastRecord(datasetrequest);

                // Service-side failures come back inside the response and are rethrown here.
                // Because this is inside the using block, the client is still disposed.
                if (response.Exception != null)
                {
                    throw response.Exception;
                }

                if (response.DataRecords != null && response.DataRecords.Count > 0)
                {
                    // Only the first returned record is used; any others are ignored.
                    var record = response.DataRecords[0];

                    var precord = new PerformanceDataRecord()
                    {
                        Occurrence = record.Occurrence,
                        Value = record.Value,
                        TimeStamp = record.AddedDate
                    };
                    return precord;
                }
            }
            // With no records, the result is a zero-valued record stamped DateTime.MinValue.
            // Passing that stamp on to GetDataRecordsSinceTimeStamp throws.
            return new PerformanceDataRecord() { Occurrence = 0, Value = 0, TimeStamp = DateTime.MinValue };
        }

        /// <summary>
        /// Unlike the other queries, the counter name is not checked; a null record list from
        /// the service gives an empty list, as the callers count it.
        /// </summary>
        public List<PerformanceDataRecord> GetAllDataRecordsForCounter(string counterName)
        {
            List<PerformanceDataRecord> recordSet = new List<PerformanceDataRecord>();

            using (var fetcher = GetPerformanceServiceClient())
            {
                // Retrieve all records for the specified counter...
                var datasetrequest = new PerformanceDataSetRequest()
                {
                    CounterName = counterName
                };

                var response = fetcher.GetPerformanceCounterDataSet(datasetrequest);

                if (response.Exception != null)
                {
                    throw response.Exception;
                }

                if (response.DataRecords != null)
                {
                    recordSet = CopyDataRecordContractCollectionToPerformanceDataRecordCollection(response.DataRecords);
                }
            }

            return recordSet;

        }

        public List<PerformanceDataRecord> GetDataRecordsSinceTimeStamp(string counterName, DateTime timeStamp)
        {
            if (string.IsNullOrEmpty(counterName))
            {
                throw new ArgumentException("Counter name must be defined");
            }

            // DateTime.MinValue is treated as meaning no time stamp was given.
            if (timeStamp == DateTime.MinValue)
            {
                throw new ArgumentException("A valid time stamp must be provided.");
            }

            using (var fetcher = GetPerformanceServiceClient())
            {
                var datasetrequest = new PerformanceDataSetRequest()
                {
                    CounterName = counterName,
                    TimeStamp = timeStamp
                };

                var response = fetcher.GetDataSetRecordsSinceTimeStamp(datasetrequest);

                if (response.Exception != null)
                {
                    throw response.Exception;
                }

                if (response.DataRecords != null)
                {
                    return CopyDataRecordContractCollectionToPerformanceDataRecordCollection(response.DataRecords);
                }
            }

            // Unlike GetAllDataRecordsForCounter, a null record list from the service yields null
            // here rather than an empty list.
            return null;
        }

        public List<PerformanceDataRecord> GetDataRecordsSinceOccurrence(string counterName, ulong occurrence)
        {
            if (string.IsNullOrEmpty(counterName))
            {
                throw new ArgumentException("Counter name must be defined");
            }

            if (occurrence < 0)
            {
                throw new ArgumentException("Occurrence can not be a negative value.");
            }

            using (var fetcher = GetPerformanceServiceClient())
            {
                var datasetrequest = new PerformanceDataSetRequest()
                {
                    CounterName = counterName,
                    Occurrence = occurrence
                };

                var response = fetcher.GetDataSetRecordsSinceOccurrence(datasetrequest);

                if (response.Exception != null)
                {
                    throw response.Exception;
                }

                if (response.DataRecords != null)
                {
                    return CopyDataRecordContractCollectionToPerformanceDataRecordCollection(response.DataRecords);
                }
            }

            // As in GetDataRecordsSinceTimeStamp, a null record list from the service yields null.
            return null;
        }

        /// <summary>
        /// Maps each contract record field by field, with AddedDate becoming TimeStamp, and keeps
        /// the service's order. An empty input gives an empty list.
        /// </summary>
        private List<PerformanceDataRecord> CopyDataRecordContractCollectionToPerformanceDataRecordCollection(List<PerformanceDataRecordContract> from)
        {
            var recordSet = new List<PerformanceDataRecord>();

            foreach (var originalRecord in from)
            {
                var newRecord = new PerformanceDataRecord()
                {
                    Occurrence = originalRecord.Occurrence,
                    TimeStamp = originalRecord.AddedDate,
                    Value = originalRecord.Value
                };
                recordSet.Add(newRecord);
            }

            return recordSet;
        }

		private PerformanceServiceClient GetPerformanceServiceClient()
		{
			// In endpoint mode the stored configuration name is passed as it is; otherwise the
			// four explicit values build the address.
			if (_useEndPointConfiguration)
			{
				return new PerformanceServiceClient(_endPointConfigurationName);
			}
			else
			{
				return new PerformanceServiceClient(Server, Port, ServiceName, ServiceInstanceName);
			}
		}

        public bool IsAlive()
        {
            try
            {
                using (var fetcher = GetPerformanceServiceClient())
                {
                    // The Boolean that Ping returns is not checked. Any exception from creating
                    // the client, making the call or disposing it makes IsAlive return false.
                    fetcher.Ping();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }   
    }
}
