using System;
using System.Collections.Generic;
using System.Threading;

using Seagull.BtSystem.DataAccess;
using Seagull.BtSystem.Support;

namespace Seagull.BtSystem.Server
{
    /// <summary>
    /// Work queued on the service's job threads; a failed item stays queued while it is in
    /// retry mode, waiting RetryTimeout between attempts.
    /// </summary>
    public interface IUserWorkItem
    {
        bool Complete { get; }
        int DataSize { get; }
        bool IsInRetryMode { get; }
        TimeSpan RetryTimeout { get; }
        WaitCallback GetCallback();
    }

    /// <summary>
    /// Base of the work items that log a print job; the job threads count their timings (in
    /// ticks) when performance publishing is on.
    /// </summary>
    [Serializable]
    public abstract class PrintJobWorkItem : BaseUserWorkItem
    {
        public long LogTime { get; protected set; }
        public long DeserialTime { get; protected set; }
        public long DbTime { get; protected set; }
    }

    /// <summary>Counters of a job thread, published when the setting PerformancePublish is on.</summary>
    [Serializable]
    public class PerformanceMsg
    {
        public PerformanceMsg()
        {
        }

        public PerformanceMsg(PerformanceMsg rhs)
        {
            ThreadID = rhs.ThreadID;
            ItemsInQ = rhs.ItemsInQ;
            Retries = rhs.Retries;
            JobsComplete = rhs.JobsComplete;
            JobsProcessed = rhs.JobsProcessed;
            LogTime = rhs.LogTime;
            DeserializeTime = rhs.DeserializeTime;
            DbStoreTime = rhs.DbStoreTime;
        }

        public int ThreadID { get; set; }
        public int ItemsInQ { get; set; }
        public int Retries { get; set; }
        public int JobsComplete { get; set; }
        public int JobsProcessed { get; set; }
        public long LogTime { get; set; }
        public long DeserializeTime { get; set; }
        public long DbStoreTime { get; set; }
    }

    /// <summary>Keeps the latest counters of each job thread for whoever reads them.</summary>
    public class PerformancePublisher
    {
        private static readonly PerformancePublisher s_instance = new PerformancePublisher();
        private readonly Dictionary<int, PerformanceMsg> m_latest = new Dictionary<int, PerformanceMsg>();

        public static PerformancePublisher Instance { get { return s_instance; } }

        public void PostResult(PerformanceMsg msg)
        {
            lock (m_latest)
                m_latest[msg.ThreadID] = msg;
        }

        public PerformanceMsg[] GetResults()
        {
            lock (m_latest)
                return new List<PerformanceMsg>(m_latest.Values).ToArray();
        }
    }

    /// <summary>The ID of this server in the Servers table.</summary>
    internal static class ServerInfo
    {
        private static int s_id = int.MinValue;

        public static int GetId(bool refresh, EntityConnection connection)
        {
            if (!refresh && Utils.IsValidID(s_id))
                return s_id;
            ServersEntity entity = EntityFactory.CreateEntity<ServersEntity>(connection);
            entity.Name = Utils.LocalMachineName;
            bool unique;
            entity.SaveUnique(out unique);
            s_id = entity.ServerID;
            return s_id;
        }

        public static void Clear()
        {
            s_id = int.MinValue;
        }
    }

    /// <summary>IDs of the format file names.</summary>
    internal class FormatNameCache : StringIdCache
    {
        private static readonly FormatNameCache m_Instance = new FormatNameCache(ECacheLoadMethod.LoadOnCacheMiss);

        public static FormatNameCache Instance { get { return m_Instance; } }

        private FormatNameCache(ECacheLoadMethod loadMethod)
            : base(loadMethod)
        {
            m_capacity = 200;
        }

        protected override StringKeyInfo CopyItem(IDataEntity iEntity)
        {
            BtFormatFileNamesEntity entity = iEntity as BtFormatFileNamesEntity;
            return entity == null ? null : new StringKeyInfo(entity.FileNameID, entity.Name);
        }

        protected override void ItemToEntity(StringKeyInfo item, string sText, IDataEntity iEntity)
        {
            BtFormatFileNamesEntity entity = iEntity as BtFormatFileNamesEntity;
            if (entity == null)
                return;
            if (sText == null)
            {
                entity.FileNameID = item.ID;
                return;
            }
            entity.SecondaryKey = item.Key;
            entity.FlagSelectedForSubKey(true);
            entity.Name = sText;
        }
    }

    /// <summary>IDs of the texts of a resource category (severities, categories, responses, object types).</summary>
    internal class StringResourceCache : EntitySourcedCache<StringResourceCache.ResourceInfo>
    {
        internal class ResourceInfo
        {
            public int ID;
            public EResourceCategories Category;
            public string Text;
        }

        private static readonly StringResourceCache m_Instance = new StringResourceCache(ECacheLoadMethod.LoadOnCacheMiss);

        public static StringResourceCache Instance { get { return m_Instance; } }

        private StringResourceCache(ECacheLoadMethod loadMethod)
            : base(loadMethod)
        {
        }

        protected override ResourceInfo CopyItem(IDataEntity iEntity)
        {
            StringResourcesEntity entity = iEntity as StringResourcesEntity;
            return entity == null ? null : new ResourceInfo { ID = entity.StringID, Category = (EResourceCategories)entity.Category, Text = entity.Text };
        }

        /// <summary>The ID of a text of the category, added when new.</summary>
        public int FindId(EResourceCategories category, string text, EntityConnection connection)
        {
            text = text ?? string.Empty;
            StringResourcesEntity entity = EntityFactory.CreateEntity<StringResourcesEntity>(connection);
            entity.Category = (int)category;
            entity.Text = text;
            ResourceInfo item = Find(i => i.Category == category && i.Text == text, entity, 2, true, ETableLockType.None);
            return item != null ? item.ID : int.MinValue;
        }
    }
}
