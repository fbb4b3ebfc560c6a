/*
 * Decides whether a deadlock-prevention exception from the data layer should be logged, by
 * tracking how often such exceptions occur across the process. ReportDeadlock keeps a running
 * count timed by a stopwatch that starts at the first one. Once the average reaches one per minute
 * it returns true once, then stays quiet until more than four hours have passed since that report.
 * At that point it resets and returns true again. All counter access is serialized by locking the
 * stopwatch. ServiceProperties.Apply calls Reset after it changes the connection string.
 */
using System;
using System.Threading;

using Seagull.BtSystem;
using Seagull.BtSystem.DataAccess;

using System.Xml.Serialization;
using System.Diagnostics;

namespace Seagull.BtSystem.Server
{
    // counts/reports DB deadlocks
    internal class DbDeadlockReporter
    {
        // 0.0166666 per second = 60 per hour
        private const double cnSixtyPerHourSecs = (1.0 / 60.0);
        /// <summary>
        /// Hours that must pass after a logged report before the counters reset and another report
        /// is allowed.
        /// </summary>
        private const int cnMinTimeBetweenReports = 4;

        // last failure
        private Stopwatch m_watch;
        private int m_count;
        /// <summary>
        /// DateTime.MaxValue means no report has been logged since the last reset.
        /// </summary>
        private DateTime m_logTime;

        private static DbDeadlockReporter m_Instance;	// single instance of the class
        public static DbDeadlockReporter Instance
        {
            get { return m_Instance; }
        }

        static DbDeadlockReporter()
        {
            m_Instance = new DbDeadlockReporter();
        }

        protected DbDeadlockReporter()
        {
            m_watch = new Stopwatch();
            m_logTime = DateTime.MaxValue;
        }

        const int cnMaxTries = 10;
        /// <summary>
        /// Each of the up to 10 attempts waits this many milliseconds for the lock, so one call can
        /// block for up to 100 seconds.
        /// </summary>
        const int cnLockTimeout = 10*1000;//10s

        public bool IsDeadlockException(Exception ex)
        {
            return EntityException.IsDeadlockPrevention(ex);
        }

        public bool ReportDeadlock(Exception ex)
        {
            if (!IsDeadlockException(ex))
                return false;

            bool log = false, isLocked = false;
            for (int i=0; i<cnMaxTries; ++i)
            {
                try
                {
                    if (!Monitor.TryEnter(m_watch, cnLockTimeout))
                        continue;
                    isLocked = true;
                    ++m_count;
                    // The first deadlock only starts timing and returns false, since a rate needs
                    // elapsed time.
                    if (m_count == 1)
                        m_watch.Start();
                    else
                    {
                        TimeSpan dt = m_watch.Elapsed;
                        if (dt.TotalSeconds > 0)
                        {
                            // Deadlocks per second since the first one. For example, 3 in 120
                            // seconds gives 0.025, which is at or above 1/60 (about 0.0167), so it
                            // qualifies.
                            double average = m_count / m_watch.Elapsed.TotalSeconds;

                            TimeSpan dtReport = TimeSpan.Zero;
                            if (m_logTime != DateTime.MaxValue)
                                dtReport = DateTime.Now-m_logTime;
                           
                            log = (average >= cnSixtyPerHourSecs);
                            if (log)
                            {
                                // On the first qualifying rate, the time is recorded and true is
                                // returned. Later ones within four hours return false. After four
                                // hours the counters reset and true is returned.
                                if (m_logTime == DateTime.MaxValue)
                                    m_logTime = DateTime.Now;
                                else if (dtReport.TotalHours > cnMinTimeBetweenReports)
                                {
                                    // restart the stopwatch/counter after a suitably long period of not reporting
                                    ResetAll();
                                }
                                else
                                    log = false;
                            }
                            else if (dtReport.TotalHours > cnMinTimeBetweenReports)
                                ResetAll();
                        }
                    }
                    break;
                }
                catch (Exception)
                {
                    // ignore failure...
                    continue;
                }
                finally
                {
                    if (isLocked)
                        Monitor.Exit(m_watch);
                }
            }
            return log;
        }

        public bool Reset()
        {
            // reset counters
            try
            {
                for (int i=0; i<cnMaxTries; ++i)
                {
                    if (Monitor.TryEnter(m_watch, cnLockTimeout))
                    {
                        ResetAll();
                        Monitor.Exit(m_watch);
                        return true;
                    }
                }
            }
            catch
            {
                Monitor.Exit(m_watch);
            }
            return false;
        }

        private void ResetAll()
        {
            m_count = 0;
            m_watch.Reset();
            m_logTime = DateTime.MaxValue;
        }
    }
}
