/*
 * Exposes live performance counter readings and stored counter data sets as a WCF service. Live
 * requests turn each counter definition into a reader, using a static cache guarded by a
 * reader-writer lock; a reader is created on first use, either for a system counter or for a
 * shared memory counter group. The data set methods look up a named data set and copy the selected
 * records into contract objects. Those methods return failures in the response's Exception field
 * and do not throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Diagnostics;
using System.Threading;

using Seagull.Framework.Logging;
using Seagull.Framework.Threading;

using Seagull.Performance;
using Seagull.Performance.SharedMemoryCounters;
using Seagull.Performance.SystemCounters;
using Seagull.Performance.CounterDataSets;

using Seagull.Services.Performance.Contracts;

using System.ServiceModel;

namespace Seagull.Services.Performance.Server
{
	/// <summary>
	/// One service object handles every call, and calls may run on several threads at once, so
	/// shared state such as the log and the reader cache must allow concurrent access.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class PerformanceService : IPerformanceService
	{
		private Log _log = new Log();
		#region Performance Counter Value Retrival Methods

		/// <summary>
		/// Returns one value per requested definition, in request order, so callers can match
		/// results by index. A definition with no reader yields 0. For example, three counters
		/// where only the second cannot be resolved give [v1, 0, v3].
		/// </summary>
		public PerformanceResponse GetPerformanceCounterValues(PerformanceRequest request)
		{
			PerformanceResponse response = new PerformanceResponse();

			List<float> counterValues = new List<float>();

			IPerformanceCounterReader reader;

			foreach (PerformanceServiceCounterDefinition counterDefinition in request.Counters)
			{

				reader = GetPerformanceCounterReader(counterDefinition);

				if (reader != null)
				{
					counterValues.Add(reader.NextValue());
				}
				else
				{
					counterValues.Add(0f);
				}
			}

			response.Counters = counterValues;

			return response;
		}

		#region Static Performance Counter Cache

		/// <summary>
		/// Pairs a cached reader with the time it was added to the cache.
		/// </summary>
		private class CachedPerformanceCounter
		{
			public CachedPerformanceCounter(IPerformanceCounterReader reader, DateTime timeStamp)
			{
				Counter = reader;
				LastUpdateTime = timeStamp;
			}

			public IPerformanceCounterReader Counter
			{
				get;
				set;
			}

			public DateTime LastUpdateTime
			{
				get;
				set;
			}
		}

		/// <summary>
		/// Static, so every service instance in the process shares one cache, keyed by the
		/// composite string built below.
		/// </summary>
		private static Dictionary<string, CachedPerformanceCounter> _counterCache = new Dictionary<string, CachedPerformanceCounter>();
		private static ReaderWriterLockSlim _cacheLock = new ReaderWriterLockSlim();

		private IPerformanceCounterReader GetPerformanceCounterReader(PerformanceServiceCounterDefinition counter)
		{
			// Counters are keyed by category, group, name and instance name, so definitions that
			// differ in any of these get their own cached reader.
			string counterKey = counter.Category + "\\" + counter.GroupName + "\\" + counter.Name + "\\" + counter.InstanceName;

			IPerformanceCounterReader performanceCounter = null;

			// Lookup and creation happen inside one upgradeable read lock. The write lock is taken
			// only around the insert, so readers are blocked just while the dictionary changes.
			using (_cacheLock.ObtainUpgradeableReadLock())
			{
				if (_counterCache.ContainsKey(counterKey) == true)
				{
					performanceCounter = _counterCache[counterKey].Counter;
				}
				else
				{

					Stopwatch overallStopWatch = Stopwatch.StartNew();

					PerformanceCounterDefinition counterDefinition = new PerformanceCounterDefinition(counter.Name);

					// System counters are found by group, counter name and instance name. Any
					// other category reads from a shared memory group, and the instance name is
					// not passed.
					if (counter.Category == CounterCategory.System)
					{
						performanceCounter = SystemPerformanceManager.GetPerformanceCounterReader(counter.GroupName, counterDefinition, counter.InstanceName);
					}
						
					else
					{
						MemoryPerformanceCounterGroup memoryCounterGroup = MemoryPerformanceManager.GetReadMemoryPerformanceCounterGroup(counter.GroupName);

						// If the group is not found, the reader stays null and the caller records
						// 0 for this counter.
						if (memoryCounterGroup != null)
						{
							performanceCounter = memoryCounterGroup.GetMemoryPerformanceCounterReader(counterDefinition);
						}

					}

					overallStopWatch.Stop();

					_log.Trace("It took {0} milliseconds to create the counter.", overallStopWatch.ElapsedMilliseconds.ToString());

					// Only readers that were created are cached, so a counter that cannot be
					// resolved is tried again on every request.
					if (performanceCounter != null)
					{
						using (_cacheLock.ObtainWriteLock())
						{
							_counterCache.Add(counterKey, new CachedPerformanceCounter(performanceCounter, DateTime.Now));
						}
					}
				}

			}


			return performanceCounter;
		}

		#endregion


		#endregion


		#region Performance Data Set Display Methods
		/// <summary>
		/// Returns at most one record. DataRecords stays null when the set has no last record. Any
		/// exception, such as one from looking up the set, comes back in Exception with DataRecords
		/// null.
		/// </summary>
		public PerformanceDataSetResponse GetPerformanceCounterDataSetLastRecord(PerformanceDataSetRequest request)
		{
			PerformanceDataSetResponse response = new PerformanceDataSetResponse();
			try
			{
				response.DataRecords = null;
				response.Exception = null;
				CounterDataSet counterDataSet = CounterDataSetManager.GetCounterDataSet(request.CounterName);

				CounterRecord record = counterDataSet.GetLastRecord();

				if (record != null)
				{
					PerformanceDataRecordContract pr = new PerformanceDataRecordContract();
					CopyCounterRecordToPerformanceDataRecordContract(record, pr);


					response.DataRecords = new List<PerformanceDataRecordContract>();

					response.DataRecords.Add(pr);
				}
			}
			catch (Exception ex)
			{
				response.DataRecords = null;
				response.Exception = ex;
			}

			return response;
		}

		/// <summary>
		/// The contract list is sized to the record count up front and filled in the order
		/// GetAllRecords returns.
		/// </summary>
		public PerformanceDataSetResponse GetPerformanceCounterDataSet(PerformanceDataSetRequest request)
		{

			PerformanceDataSetResponse response = new PerformanceDataSetResponse();
			try
			{
				CounterDataSet counterDataSet = CounterDataSetManager.GetCounterDataSet(request.CounterName);

				List<CounterRecord> allRecords = counterDataSet.GetAllRecords();

				response.DataRecords = new List<PerformanceDataRecordContract>(allRecords.Count);

				PerformanceDataRecordContract pr;

				foreach (CounterRecord record in allRecords)
				{
					pr = new PerformanceDataRecordContract();

					CopyCounterRecordToPerformanceDataRecordContract(record, pr);

					response.DataRecords.Add(pr);
				}

			}
			catch (Exception ex)
			{
				response.Exception = ex;
				response.DataRecords = null;
			}

			return response;
		}

		public PerformanceDataSetResponse GetDataSetRecordsSinceTimeStamp(PerformanceDataSetRequest request)
		{
			PerformanceDataSetResponse response = new PerformanceDataSetResponse();
			try
			{
				CounterDataSet counterDataSet = CounterDataSetManager.GetCounterDataSet(request.CounterName);

				List<CounterRecord> records = null;

				// A timestamp of DateTime.MinValue, the default for an unset DateTime, is treated
				// as no timestamp. It leaves DataRecords null instead of returning every record.
				if (request.TimeStamp > DateTime.MinValue)
				{
					records = counterDataSet.GetRecordsSince(request.TimeStamp);
				}

				if (records != null)
				{
					response.DataRecords = new List<PerformanceDataRecordContract>();

					PerformanceDataRecordContract pr;

					foreach (CounterRecord record in records)
					{
						pr = new PerformanceDataRecordContract();

						CopyCounterRecordToPerformanceDataRecordContract(record, pr);

						response.DataRecords.Add(pr);
					}
				}
			}
			catch (Exception ex)
			{
				response.Exception = ex;
				response.DataRecords = null;
			}

			return response;
		}

		public PerformanceDataSetResponse GetDataSetRecordsSinceOccurrence(PerformanceDataSetRequest request)
		{
			PerformanceDataSetResponse response = new PerformanceDataSetResponse();
			try
			{
				CounterDataSet counterDataSet = CounterDataSetManager.GetCounterDataSet(request.CounterName);

				List<CounterRecord> records = null;

				// A negative occurrence is treated as no request and leaves DataRecords null. Zero
				// or higher selects the occurrence-based GetRecordsSince overload.
				if (request.Occurrence >= 0)
				{
					records = counterDataSet.GetRecordsSince(request.Occurrence);
				}

				if (records != null)
				{
					response.DataRecords = new List<PerformanceDataRecordContract>();

					PerformanceDataRecordContract pr;

					foreach (CounterRecord record in records)
					{
						pr = new PerformanceDataRecordContract();

						CopyCounterRecordToPerformanceDataRecordContract(record, pr);

						response.DataRecords.Add(pr);
					}
				}
			}
			catch (Exception ex)
			{
				response.Exception = ex;
				response.DataRecords = null;
			}

			return response;
		}


		#endregion
		
		/// <summary>
		/// Lets clients check that the service answers without touching any counters.
		/// </summary>
		public bool Ping()
		{
			return true;
		}

		private void CopyCounterRecordToPerformanceDataRecordContract(CounterRecord from, PerformanceDataRecordContract to)
		{
			// The record's AddedData property maps to the contract's AddedDate.
			to.AddedDate = from.AddedData;
			to.Occurrence = from.Occurrence;
			to.Value = from.Value;
		}
	}
}
