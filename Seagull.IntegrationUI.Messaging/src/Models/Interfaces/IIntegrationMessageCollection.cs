using System;
using System.Collections.Generic;

namespace Seagull.IntegrationUI.Messaging.Models.Interfaces
{
    /// <summary>
    /// A bounded list of messages that the message views watch and export.
    /// </summary>
    public interface IIntegrationMessageCollection<T>
    {
        IList<T> DataSet { get; }

        Action<int, T> ListChanged { get; set; }

        Action NotifyListChanged { get; set; }

        void Add(T message);

        void Clear();

        int Count();

        int Count(Func<T, bool> filterExpression);

        void RemoveOldRecords(Int64 olderThanTicks);

        void RemoveMessages(Guid integrationGUID, String serviceInstanceName);

        T Last();

        void ExportToFile(string path, ExportFormat dataFormat);
    }
}
