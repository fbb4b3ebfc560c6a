using System.ServiceModel;

namespace Seagull.Services.Performance.Contracts
{
    /// <summary>
    /// The performance service of a host: current counter values and the records of its counter
    /// data sets.
    /// </summary>
    [ServiceContract]
    public interface IPerformanceService
    {
        [OperationContract]
        PerformanceResponse GetPerformanceCounterValues(PerformanceRequest request);

        [OperationContract]
        PerformanceDataSetResponse GetPerformanceCounterDataSetLastRecord(PerformanceDataSetRequest request);

        [OperationContract]
        PerformanceDataSetResponse GetPerformanceCounterDataSet(PerformanceDataSetRequest request);

        [OperationContract]
        PerformanceDataSetResponse GetDataSetRecordsSinceTimeStamp(PerformanceDataSetRequest request);

        [OperationContract]
        PerformanceDataSetResponse GetDataSetRecordsSinceOccurrence(PerformanceDataSetRequest request);

        [OperationContract]
        bool Ping();
    }
}
