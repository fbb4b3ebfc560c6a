using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Seagull.BtSystem.Diagnostics;
using Seagull.BarTender.Print;
using Seagull.BarTender.PrintServer.Core;
using Seagull.BtSystem.DataAccess;
using System.Xml.Serialization;
using Seagull.BarTender;
using Seagull.BarTender.PrintServer;
using Microsoft.Win32;
using Seagull.BtSystem.Network;
using Seagull.BtSystem.Support;
using System.ServiceProcess;

namespace Seagull.BtSystem.Server
{
    /// <summary>
    /// Thread manager class which allow a <see cref="IUserWorkItem"/> to be queued on a thread
    /// </summary>
#pragma warning disable 1591 // Disable missing XML comment warning
    public class JobThreadManager
    {
        #region ReleaseCounter

        /// <summary>
        /// Pairs a job thread with the number of Release calls still expected for one job Guid. The
        /// counter is decremented under a lock on the JobThread it belongs to.
        /// </summary>
        private class ReleaseCounter
        {
            private JobThread m_jobThread;
            private int m_releaseCounter;

            public ReleaseCounter(JobThread jobThread, int releaseCounter)
            {
                m_jobThread = jobThread;
                m_releaseCounter = releaseCounter;
            }

            public JobThread Thread
            {
                get { return m_jobThread; }
            }

            public int Counter
            {
                get { return m_releaseCounter; }
            }

            /// <summary>
            /// Nothing here stops the counter going below zero. If more Release calls arrive than
            /// were announced, the entry skips zero and stays in the dictionary.
            /// </summary>
            public void Release()
            {
                lock(m_jobThread)
                {
                    m_releaseCounter--;
                }
            }
        }

        #endregion

        #region JobDictionary

        /// <summary>
        /// Maps a job Guid to its ReleaseCounter. Callers must hold the lock on this dictionary,
        /// because Dictionary is not thread-safe.
        /// </summary>
        private class JobDictionary : Dictionary<Guid, ReleaseCounter>
        {
            public void Release(Guid guid)
            {
                ReleaseCounter releaseCounter = null;
                if (TryGetValue(guid, out releaseCounter))
                {
                    releaseCounter.Release();
                    // The entry is removed only when the count is exactly zero. Once it is
                    // removed, a later item with the same Guid may land on a different thread.
                    if (releaseCounter.Counter == 0)
                    {
                        Remove(guid);
                    }
                }
            }
        }

        #endregion

        List<JobThread> m_threads;
        JobDictionary m_printJobs;

        /// <summary>
        /// Constructs a new JobThreadManager
        /// </summary>
        public JobThreadManager(string name, int numberOfThreads)
        {
            try
            {
                // Zero or negative counts are raised to 1, so m_threads is never empty and
                // SmallestQueue can read index 0.
                if(numberOfThreads < 1)
                {
                    numberOfThreads = 1;
                }
                m_threads = new List<JobThread>(numberOfThreads);
                m_printJobs = new JobDictionary();

                for(int i = 0; i < numberOfThreads; i++)
                {
                    // Each thread gets the given name with its index appended, e.g. "Print" with 3
                    // threads gives "Print0", "Print1" and "Print2".
                    m_threads.Add(new JobThread(null, name + i.ToString()));
                }
            }
            catch(Exception ex)
            {
                // Errors are only traced. A failure part-way through can leave fewer threads than
                // requested, and a failure before the list is created leaves m_threads null.
                DataServiceTrace.TraceErrorNoDb(MsgNum.JobThreadManager0094, DataServiceTrace.CategoryBtSystemService, ex);
            }
        }

        /// <summary>
        /// Queue a <see cref="IUserWorkItem"/> on the thread with the smallest queue. For printing information, use 
        /// the <see cref="QueueUserWorkItem(IUserWorkItem, Guid, int)"/> method overload.
        /// </summary>
        /// <param name="workItem">the <see cref="IUserWorkItem"/> to be queued</param>
        public void QueueUserWorkItem(IUserWorkItem workItem)
        {
#pragma warning restore 1591 // Return warning back to default
            // Guid.Empty means no affinity, so each call goes to whichever thread is least loaded
            // at that moment.
            QueueUserWorkItem(workItem, Guid.Empty, 0);
        }

        /// <summary>
        /// Queue a <see cref="IUserWorkItem"/> on the thread with the smallest queue. If the specified Guid
        /// is not <see cref="Guid.Empty"/>, then all work items with the same Guid will be queued on the same JobThread.
        /// This assures that multi-part printing will work without intermixing. The JobThreadManager keeps track of the 
        /// sum of all internal JobThread queues. It can be used as a return channel to notify the downstream processes when a 
        /// queue becomes available.
        /// </summary>
        /// <param name="workItem">the <see cref="IUserWorkItem"/> to be queued</param>
        /// <param name="jobGuid">a unique identifier for this user work item. Work items with the same Guid will be 
        /// queued on the same JobThread. You should use <see cref="Guid.Empty"/> unless you want to tie several work items
        /// together on the same JobThread.</param>
        /// <param name="releaseCounter">the number of job you are going to send for this jobGuid. The JobThreadManager 
        /// will keep track of that jobGuid until the release count reaches the releaseCounter specifyied.</param>
        public void QueueUserWorkItem(IUserWorkItem workItem, Guid jobGuid, int releaseCounter)
        {
            // Ungrouped items skip the dictionary and its lock entirely.
            if(jobGuid == Guid.Empty)
            {
                //no job Guid specified, so queue the print job on the thread with the smallest queue
                SmallestQueue().QueueUserWorkItem(workItem);                
                return;
            }

            lock(m_printJobs)
            {
                ReleaseCounter curRelease = null;
                // The first item for a Guid fixes the thread and the release count. For later
                // items with the same Guid, the releaseCounter argument is ignored.
                if(!m_printJobs.TryGetValue(jobGuid, out curRelease))
                {
                    //no instance of the same job Guid in the dictionary, so create a new ReleaseCounter object and add it to the dictionary
                    curRelease = new JobThreadManager.ReleaseCounter(SmallestQueue(), releaseCounter);
                    m_printJobs[jobGuid] = curRelease;
                }

                // Items are queued while still holding the dictionary lock. This keeps items of
                // one Guid in arrival order on their thread and stops a concurrent Release from
                // removing the entry in between.
                curRelease.Thread.QueueUserWorkItem(workItem);
            }
        }

        /// <summary>
        /// Release the jobGuid from the release pool. DataService will call this method when all the jobs have been queued
        /// on the job thread. Once the internal counter reaches the user-provided releasecounter, the Guid is finally release from the dictionary.
        /// </summary>
        /// <param name="guid"></param>
        public void Release(Guid guid)
        {
            // This takes the same lock as the grouped QueueUserWorkItem, so a release cannot
            // interleave with queuing for the same Guid. An unknown Guid is ignored.
            lock (m_printJobs)
            {
                m_printJobs.Release(guid);
            }
        }

        /// <summary>
        /// Gets the thread containing the smallest queue
        /// </summary>
        /// <returns>the <see cref="JobThread"/> with a queue size less than or equal to the queue size of the others</returns>
        private JobThread SmallestQueue()
        {
            JobThread smallestThread = m_threads[0];
            int queueSize = smallestThread.QueueSizeNoLock;

            //get the thread containing the smallest queue
            foreach (JobThread thread in m_threads)
            {
                if (thread.QueueSizeNoLock < queueSize)
                {
                    smallestThread = thread;
                    queueSize = smallestThread.QueueSizeNoLock;
                }
            }
            return smallestThread;
        }

        #region SuspendAll, ResumeAll
        
        private delegate void SuspendDelegate(TimeSpan ts);
        
        /// <summary>
        /// Suspends all threads
        /// </summary>
        public void SuspendAll()
        {
            //call async to take advantage of multithreading
            WaitHandle[] waitHandles = new WaitHandle[m_threads.Count];
            // Each Suspend runs on a thread-pool thread, so the per-thread timeouts overlap
            // instead of adding up. For example, 4 threads with a 10 s timeout wait about 10 s in
            // total, not 40 s.
            for(int i=0; i < m_threads.Count; i++)
            {
                SuspendDelegate suspendMethod = new SuspendDelegate(m_threads[i].Suspend);
                IAsyncResult res = suspendMethod.BeginInvoke(TimeSpan.FromSeconds(ServiceProperties.Instance.DataServiceSettings.ThreadShutDownTimeout), null, null);
                waitHandles[i] = res.AsyncWaitHandle;
            }
            // WaitHandle.WaitAll accepts at most 64 handles and throws with more, which limits how
            // many threads this can cover. It also cannot be called on an STA thread.
            WaitHandle.WaitAll(waitHandles);
        }

        /// <summary>
        /// Resumes all threads
        /// </summary>
        public void ResumeAll()
        {
            foreach(JobThread thread in m_threads)
            {
                thread.Resume();
            }
        }
        #endregion

        /// <summary>
        /// Determines if all the job threads have an empty job queue
        /// </summary>
        /// <returns>True if all job queues are empty, otherwise false</returns>
        public bool IsJobQueueEmpty()
        {
            foreach(JobThread thread in m_threads)
            {
                if(!thread.IsEmpty)
                {
                    return false;
                }
            }
            return true;
        }

        #region StopAllThreads, StartAllThreads

        private delegate void StopDelegate(TimeSpan ts);

        /// <summary>
        /// Stops all threads
        /// </summary>
        public void StopAll()
        {
            //call async to take advantage of multithreading
            WaitHandle[] waitHandles = new WaitHandle[m_threads.Count];
            // This uses the same parallel pattern as SuspendAll: every Stop shares one timeout
            // window and the call returns only when all have finished.
            for(int i=0; i < m_threads.Count; i++)
            {
                StopDelegate stopMethod = new StopDelegate(m_threads[i].Stop);
                IAsyncResult res = stopMethod.BeginInvoke(TimeSpan.FromSeconds(ServiceProperties.Instance.DataServiceSettings.ThreadShutDownTimeout), null, null);
                waitHandles[i] = res.AsyncWaitHandle;
            }
            // EndInvoke is never called, so any exception thrown by a Stop call is not observed
            // here.
            WaitHandle.WaitAll(waitHandles);
        }

        /// <summary>
        /// Starts all threads
        /// </summary>
        public void StartAll()
        {
            foreach(JobThread thread in m_threads)
            {
                thread.Start();
            }
        }
        #endregion

        /// <summary>
        /// This is compiled out of release builds. It traces only when the dictionary size is a
        /// multiple of 10, including 0.
        /// </summary>
        [Conditional("DEBUG")]
        private void DebugInfo()
        {
            if (m_printJobs.Count % 10 == 0)
            {
                DataServiceTrace.TraceVerbose(MsgNum.JobThreadManager0053, DataServiceTrace.CategoryBtSystemService, "Job Dictionary: " + m_printJobs.Count.ToString());
            }
        }
    }
}
