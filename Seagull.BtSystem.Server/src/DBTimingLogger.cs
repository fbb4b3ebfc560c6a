using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Seagull.BtSystem.Server
{
    /// <summary>
    /// Collects timing entries in memory and appends them as "name,milliseconds" lines to a CSV
    /// file. LogTime and FlushLog compile away entirely unless DATABASETIMING is defined at the
    /// call site.
    /// </summary>
    internal class DbTimingLogger
    {
        // We will keep the stats in a list and limit the size to 1000. That should be plenty
        // for logging timing data.
        private List<TimingStat> m_stats = new List<TimingStat>();
        // The maximum number of stats to write into the log in one write operation
        private int m_logLimit = 1000;
        // Gets the default path for the Logs
        private static readonly string cnPathLoc = @"C:\BarTender\Projects\Project3\DataServices\Service\TimingLogs\";
        // Default log Name
        private string m_logName = "DatabaseTiming.csv";

        /// <summary>
        /// Singleton Pattern for the DbTimingLogger
        /// </summary>
        private static readonly DbTimingLogger m_Instance = null;
        /// <summary>
        /// LogLimit and LogName are shared by every caller through this one instance.
        /// </summary>
        public static DbTimingLogger Instance { get { return m_Instance; } }

        /// <summary>
        /// Static constructor
        /// </summary>
        static DbTimingLogger() { m_Instance = new DbTimingLogger(); }

        public DbTimingLogger() { }

        /// <summary>
        /// Number of stats collected before the log is flushed
        /// </summary>
        public int LogLimit { get { return m_logLimit; } set { m_logLimit = value; } }

        /// <summary>
        /// LogName
        /// </summary>
        public string LogName { get { return m_logName; } set { m_logName = value; } }


        /// <summary>
        /// Calls to this method, including their argument evaluation, are removed by the compiler
        /// when DATABASETIMING is not defined.
        /// </summary>
        [Conditional("DATABASETIMING")]
        public void LogTime(string name, DateTime startTime, DateTime endTime)
        {
            TimingStat stat = new TimingStat(name, startTime, endTime);
            int size = 0;
            lock (this)
            {
                m_stats.Add(stat);
                // Reduce the size if stats are getting too big
                size = m_stats.Count;
            }
            // Flushes once the count exceeds the limit, so a limit of 1000 writes 1001 entries; a
            // limit of zero or less disables automatic flushing and the list grows until FlushLog
            // or ClearLog is called.
            if (size > m_logLimit && m_logLimit > 0)
                FlushLog();
        }

        [Conditional("DATABASETIMING")]
        public void FlushLog()
        {

            // If we have nothing to do, don't bother constructing the log file
            string path = cnPathLoc + LogName;
            try
            {
                // Writing happens inside the lock so entries added during the write cannot be
                // cleared without being logged.
                lock (this)
                {
                    if (m_stats.Count <= 0)
                        return;
                    // Opens in append mode, so successive flushes accumulate in the same file.
                    using (System.IO.StreamWriter logFile = new System.IO.StreamWriter(path, true))
                    {
                       foreach (TimingStat stat in m_stats)
                            logFile.WriteLine(stat.Name + "," + stat.ElapsedMillisecs.ToString());
                    }
                    // Only reached after a successful write; if the file cannot be opened the
                    // exception is swallowed and the entries stay in memory for the next attempt.
                    m_stats.Clear();
                }
            }
            catch (Exception) { }
        }// end void FlushLog()

        /// <summary>
        /// Clears the collected stats.
        /// </summary>
        public void ClearLog()
        {
            lock (this)
            {
                m_stats.Clear();
            }
        }

        // Simple structure to hold the 3 timing values
        class TimingStat
        {
            private string m_name = string.Empty;
            public string Name
            {
                get { return m_name; }
                set { m_name = value; }
            }

            private DateTime m_startTime;
            public DateTime StartTime
            {
                get { return m_startTime; }
                set { m_startTime = value; }
            }

            private DateTime m_endTime;
            public DateTime EndTime
            {
                get { return m_endTime; }
                set { m_endTime = value; }
            }


            public int ElapsedMillisecs
            {
                // Truncated to whole milliseconds; an end time before the start gives a negative
                // value.
                get { return (int)(m_endTime - m_startTime).TotalMilliseconds; }
            }

            public TimingStat(string name, DateTime startTime, DateTime endTime)
            {
                m_name = name;
                m_startTime = startTime;
                m_endTime = endTime;
            }
        }
    }// end class DbTimingLogger
}// end nameSpace
