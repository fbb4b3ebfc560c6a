/*
 * Runs queued work items one at a time on a single background thread. Items are held in an
 * in-memory queue and spill to numbered files in a cache directory when memory limits are reached
 * or earlier spill files are still pending. QueueUserWorkItem either enqueues an item and releases
 * the semaphore once, or appends the item to the current spill file. Run waits on that semaphore,
 * peeks and executes the head item, dequeues it only once it is finished, and then refills an
 * empty queue from the oldest spill file. Start loads files left on disk before starting the
 * thread, and Stop halts the thread and then writes the remaining in-memory items to file number
 * zero so they replay first. Queue and file bookkeeping shared between threads is changed under a
 * lock on m_queue.
 */
using System;
using System.Collections;
using Seagull.BtSystem.Support;
using System.Threading;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;
using Seagull.BtSystem;
using BtStrings = Seagull.BtSystem.BtStringResources.BtStrings;
using Seagull.BtSystem.Diagnostics;

namespace Seagull.BtSystem.Server
{
    public sealed class JobThread : IDisposable
    {
        /// <summary>
        /// Takes the queue lock, unlike QueueSizeNoLock, which may return a count that another
        /// thread is changing at that moment.
        /// </summary>
        public bool IsEmpty
        {
            get { lock (m_queue) { return (m_queue.Count == 0); } }
        }
        public int QueueSizeNoLock
        {
            get { return m_queue.Count; }
        }

        #region public constructors
        /// <summary>
        /// One queued entry. Only WorkItem is written to spill files; Callback and Context are not
        /// serialized, and Load(string) rebuilds Callback from the restored work item.
        /// </summary>
        [Serializable]
        class WaitQueueItem
        {
            [NonSerialized]
            public WaitCallback Callback;
            public IUserWorkItem WorkItem;
            [NonSerialized]
            public ExecutionContext Context;
        }

        /// <summary>
        /// Lets a queue file bring back only what the queue writes: its items, their work items
        /// and the plain values these hold; any other type ends the read of the file.
        /// </summary>
        sealed class QueueFileBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Passing true makes an unresolvable type name throw instead of returning null, so
                // the checks below never see null. The SerializationException thrown at the end is
                // caught in Load(string) as the end of the file, so items read before it stay
                // queued.
                Type type = Type.GetType(typeName + ", " + assemblyName, true);
                if (type == typeof(WaitQueueItem) || typeof(IUserWorkItem).IsAssignableFrom(type)
                    || type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Guid)
                    || type == typeof(DateTime) || type == typeof(TimeSpan))
                {
                    return type;
                }
                throw new SerializationException("A job queue file may not hold " + typeName);
            }
        }

        /// <summary>
        /// Counts items in m_queue that Run has not yet taken: one Release per enqueued item,
        /// Release(count) per loaded file, and drained to zero by Save.
        /// </summary>
        Semaphore m_workWaiting;
        /// <summary>
        /// Set by Suspend to make Run leave its loop; reset by Resume before a thread starts.
        /// </summary>
        ManualResetEvent m_shutdownEvent;
        Thread m_thread;
        WaitCallback m_staticCallback;
        /// <summary>
        /// In-memory items in arrival order; also the lock object for the queue and spill-file
        /// bookkeeping below.
        /// </summary>
        Queue<WaitQueueItem> m_queue = new Queue<WaitQueueItem>();
        /// <summary>
        /// Names, without directory, of spill files waiting to be replayed, oldest first. While the
        /// list is non-empty, new items go to disk so that they stay behind older ones.
        /// </summary>
        List<string> m_hdQueue = new List<string>();
        /// <summary>
        /// Set once by the static constructor and always ends with a backslash, so file names are
        /// appended to it directly.
        /// </summary>
        static readonly string m_cacheDirectory;
        string m_hdFileName = string.Empty;
        /// <summary>
        /// Number of the spill file being appended to; spill files are numbered from 1, and number
        /// 0 is used by Save.
        /// </summary>
        uint m_hdCurrentNumber = 1;
        int m_maxJobsInRam;
        /// <summary>
        /// Byte limit for in-memory data as summed from DataSize; 0 or less disables both the byte
        /// limit and the byte-based file rollover.
        /// </summary>
        int m_maxQueueSizeInRam = ServiceProperties.Instance.DataServiceSettings.ThreadQueueSizeInRam;
        /// <summary>
        /// Sum of DataSize of the items in m_queue, added to on enqueue only while
        /// m_maxQueueSizeInRam is positive.
        /// </summary>
        int m_currentQueueSize;
        /// <summary>
        /// Counts items in the current spill file when files roll over by job count, while
        /// m_dataSizeInCurrentFile sums their DataSize when files roll over by bytes. A zero value
        /// means the file's name has not yet been added to m_hdQueue.
        /// </summary>
        int m_jobsInCurrendFile = 0;
        int m_dataSizeInCurrentFile = 0;
        // Free disk space, in bytes.
        Int64 m_minHdFreeSpace  = 0;
        /// <summary>
        /// Set when an item could not be spilled for lack of disk space, so the error is traced
        /// only once and later items are not written. It is cleared by Start and when all spill
        /// files have been replayed.
        /// </summary>
        bool m_losingData = false;
        DriveInfo m_driveInfo;

        /// <summary>
        /// Uses the configured cache path if Utils.GetCachePath succeeds, otherwise the directory
        /// of the running executable.
        /// </summary>
        static JobThread()
        {
            if (Utils.GetCachePath(out m_cacheDirectory))
            {
                m_cacheDirectory += @"\";
            }
            else
            {
                m_cacheDirectory 
                    = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\";
            }
        }

        public JobThread(WaitCallback staticCallback, string hdFileName)
        {
            m_staticCallback = staticCallback;
            m_hdFileName = hdFileName;
            m_workWaiting = new Semaphore(0, Int32.MaxValue);
            m_shutdownEvent = new ManualResetEvent(false);
            // Free space is checked on the drive that holds the cache directory.
            m_driveInfo = new DriveInfo(Path.GetPathRoot(m_cacheDirectory));
            DataServiceDatabaseCache cache = ServiceProperties.Instance.DataServiceOptions.Database.Cache;
            // With caching enabled, a limit of 500 becomes 500,000,000 bytes. With caching
            // disabled the minimum stays 0, so spilling stops only when no free space is reported.
            if (cache.Enable)
            {
                // convert the diskspace limit from megabytes to bytes.
                m_minHdFreeSpace = cache.StopIfFreeDiskSpaceLessThan * 1000 * 1000;
            }
        }

        #endregion

        #region public methods
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Stops the thread with a two-second grace period and saves the in-memory queue; does
        /// nothing when no thread exists.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_thread != null)
                {
                    Stop(TimeSpan.FromSeconds(2));
                    m_thread = null;
                    GC.SuppressFinalize(this);
                }
            }
        }

        /// <summary>
        /// Loads spill files before the thread starts, so the first wait already sees their
        /// semaphore counts, and clears the data-loss flag so spilling can resume.
        /// </summary>
        public void Start()
        {
            Load();
            m_losingData = false;
            Resume();
        }

        /// <summary>
        /// Order matters: the thread is stopped first, so no item is being executed or dequeued
        /// while Save writes and clears the queue.
        /// </summary>
        public void Stop(TimeSpan ts)
        {
            Suspend(ts);
            Save();
        }

        public void Suspend(TimeSpan ts)
        {
            try
            {
                // Run checks this event only between items, so an item under execution or in retry
                // keeps the thread busy until it finishes.
                m_shutdownEvent.Set();

                if (m_thread != null)
                {
                    // If Run does not exit within ts, for example while a callback or a retry
                    // sleep is running, the thread is aborted; Run swallows the
                    // ThreadAbortException.
                    if (false == m_thread.Join(ts))
                    {
                        m_thread.Abort();
                    }
                    m_thread = null;
                }
            }
            catch (Exception ex)
            {
                DataServiceTrace.TraceErrorNoDb(MsgNum.IDS_CANNOT_STOP_JOB_THREAD, 
                    DataServiceTrace.CategoryBtSystemService, ex);
            }
        }

        public void Resume()
        {
            try
            {
                // The event is reset before a thread is created so that a new Run does not exit at
                // once.
                m_shutdownEvent.Reset();
                if (m_thread == null)
                {
                    m_thread = new Thread(new ThreadStart(this.Run));
                    m_thread.IsBackground = true;
                }

                m_thread.Start();
            }
            catch (Exception ex)
            {
                DataServiceTrace.TraceErrorNoDb(MsgNum.IDS_CANNOT_RUN_JOB_THREAD,
                    DataServiceTrace.CategoryBtSystemService, ex);
            }
        }

        /// <summary>
        /// Queue a work requiest onto the threadpool.  If no work is 
        /// queued for execution then there is no need to run the 
        /// threadpool vehicle.
        /// </summary>
        public void QueueUserWorkItem(IUserWorkItem workItem)
        {
            // Set inside the lock and traced after the lock is released, keeping the trace call
            // outside the lock.
            string hdMessage = null;
            // work items get queued on an instance basis.
            WaitQueueItem waitQueueItem
                = new WaitQueueItem();
            waitQueueItem.Callback = workItem.GetCallback();
            waitQueueItem.WorkItem = workItem;
            // At least one of the two callbacks must exist, because Run prefers m_staticCallback
            // and falls back to the item's own callback.
            if (waitQueueItem.Callback == null && m_staticCallback == null)
            {
                throw new ArgumentNullException("callback");
            }

            // Items go to disk when spill files are pending, when in-memory bytes already exceed
            // the limit, or when the job-count limit is reached. The first condition keeps arrival
            // order, since Run drains m_queue before replaying files.
            lock (m_queue)
            {
                // If we have some entries on the hd, then do not do the in memory queue.
                if ((m_hdQueue.Count > 0) || 
                    ((m_maxQueueSizeInRam > 0) 
                     && (m_currentQueueSize > m_maxQueueSizeInRam)) 
                    || ((m_maxJobsInRam > 0) 
                        && (m_queue.Count >= m_maxJobsInRam)))
                {
                    // Ensure that we have enough free disk space to record the message to a file.
                    if (!m_losingData && m_driveInfo.AvailableFreeSpace > m_minHdFreeSpace)
                    {
                        // Rolls over to a new file number once the current file holds more than
                        // the byte limit. For example, with a 1,000,000 limit, a file at 1,000,010
                        // bytes makes this item open the next number and reset the byte count to
                        // 0.
                        if (m_maxQueueSizeInRam > 0)
                        {
                            if (m_dataSizeInCurrentFile > m_maxQueueSizeInRam)
                            {
                                m_dataSizeInCurrentFile = 0;
                                ++m_hdCurrentNumber;
                            }
                        }
                        else if ((m_maxJobsInRam > 0) 
                                 && (m_jobsInCurrendFile >= m_maxJobsInRam))
                        {
                            m_jobsInCurrendFile = 0;
                            ++m_hdCurrentNumber;
                        }
                        
                        // The number is padded to ten digits so names sort by number: prefix jobs
                        // and number 3 give jobs.0000000003.eds.
                        string fileName = m_hdFileName + "." + m_hdCurrentNumber.ToString("D10") + ".eds";
                        string fullPath = m_cacheDirectory + fileName;
                        // Append mode creates the file if needed, so successive items are
                        // serialized one after another into the same file.
                        Stream hdWriteStream
                            = File.Open(fullPath, FileMode.Append);

                        BinaryFormatter formatter = new BinaryFormatter();
                        formatter.Serialize(hdWriteStream, waitQueueItem);
                        hdWriteStream.Close();
                        // Counters are updated only after the write returns. A zero counter marks
                        // a file's first item, which is when its name is recorded in m_hdQueue.
                        if (m_maxQueueSizeInRam > 0)
                        {
                            // Add the filename to our file list (if it has not already been added).
                            if (m_dataSizeInCurrentFile == 0)
                            {
                                m_hdQueue.Add(fileName);
                            }
                            m_dataSizeInCurrentFile += workItem.DataSize;
                        }
                        else if (m_maxJobsInRam > 0)
                        {
                            // Add the filename to our file list (if it has not already been added).
                            if (m_jobsInCurrendFile == 0)
                            {
                                m_hdQueue.Add(fileName);
                            }
                            m_jobsInCurrendFile++;
                        }
                    }
                    else if (!m_losingData)
                    {
                        // Reached only on the first failure; while m_losingData is set, later
                        // items are neither spilled nor queued and nothing more is traced.
                        hdMessage = BtStrings.IDS_NOT_ENOUGH_DISK_SPACE_TO_CACHE_INCOMING_MESSAGES;
                        m_losingData = true;
                    }
                }
                else
                {
                    // Each in-memory item gets one semaphore count, which Run's WaitAny consumes.
                    m_queue.Enqueue(waitQueueItem);
                    if (m_maxQueueSizeInRam > 0)
                    {
                        m_currentQueueSize += workItem.DataSize;
                    }
                    m_workWaiting.Release();
                }
            }
            if (hdMessage != null)
            {
                DataServiceTrace.TraceErrorNoDb(MsgNum.IDS_CANNOT_CACHE_INCOMING_MESSAGES, hdMessage);
            }
        }

        #endregion

        #region private instance methods

        /// <summary>
        /// Waits for work, then executes the head item, repeating it while it stays in retry mode.
        /// The item is dequeued only once it is finished, so it remains in m_queue, and is written
        /// by Save, while it runs.
        /// </summary>
        void Run()
        {
            try
            {
                WaitQueueItem waitQueueItem = null;
                // The shutdown event comes first because WaitAny reports the lowest signaled
                // index, so shutdown wins when both handles are signaled.
                WaitHandle[] handles = new WaitHandle[2]
                        {
                            m_shutdownEvent,
                            m_workWaiting
                        };
                PerformanceMsg msg = new PerformanceMsg();
                PerformancePublisher perf = PerformancePublisher.Instance;
                bool publish = ServiceProperties.Instance.DataServiceSettings.PerformancePublish;
                int lastSize = -1;
                int qSize;

                msg.ThreadID = Thread.CurrentThread.ManagedThreadId;
                while (true)
                {
                    try
                    {
                        // The one-second timeout lets the loop publish the queue length whenever
                        // it has changed since the last post, even when no work arrives.
                        int n = WaitHandle.WaitAny(handles, 1000, false);
                        if (n == WaitHandle.WaitTimeout)
                        {
                            if (publish)
                            {
                                qSize = m_queue.Count;
                                if (lastSize != qSize)
                                {
                                    msg.ItemsInQ = qSize;
                                    perf.PostResult(new PerformanceMsg(msg));
                                    lastSize = qSize;
                                }
                            }

                            continue;
                        }
                        if (n == 0)
                        {
                            break;
                        }

                        lock (m_queue)
                        {
                            // Peek, not Dequeue: the item leaves the queue only after it completes
                            // or leaves retry mode.
                            waitQueueItem = m_queue.Peek();
                        }
                    }
                    catch (Exception ex)
                    {
                        DataServiceTrace.TraceError(MsgNum.IDS_CANNOT_FIND_JOB_ITEM,
                            DataServiceTrace.CategoryBtSystemService, 
                            BtStrings.IDS_CANNOT_FIND_JOB_ITEM + ": ", ex);
                    }

                    // Loops over the same item while it stays incomplete and in retry mode;
                    // waitQueueItem becomes null only after the item is dequeued.
                    while (waitQueueItem != null)
                    {
                        try
                        {
                            if ((waitQueueItem.WorkItem != null)
                                && (waitQueueItem.WorkItem.IsInRetryMode))
                            {
                                // Waits out the item's retry delay before each repeat attempt.
                                Thread.Sleep(waitQueueItem.WorkItem.RetryTimeout);
                            }
                            WaitCallback callback = m_staticCallback;
                            if (callback == null)
                            {
                                callback = waitQueueItem.Callback;
                            }

                            // When an execution context is present, the callback runs inside it;
                            // otherwise it is called directly, with the work item as state.
                            if (waitQueueItem.Context != null)
                            {
                                ExecutionContext.Run(waitQueueItem.Context,
                                    new ContextCallback(callback),
                                    waitQueueItem.WorkItem);
                            }
                            else
                            {
                                callback(waitQueueItem.WorkItem);
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            // Do not log thread aborted exceptions. 
                            return;
                        }
                        catch (Exception ex)
                        {
                            // Other failures are traced and fall through to the completion check
                            // below, so an item still in retry mode is run again.
                            DataServiceTrace.TraceError(MsgNum.IDS_JOB_ITEM_ERROR,
                                DataServiceTrace.CategoryBtSystemService, 
                                BtStrings.IDS_JOB_ITEM_ERROR + ": ", ex);
                        }

                        // Performance figures are tracked only for PrintJobWorkItem items; other
                        // work items are processed without them.
                        PrintJobWorkItem printJobWorkItem = waitQueueItem.WorkItem as PrintJobWorkItem;
                        // If the item is in retry mode, retry it before
                        // deleting it.
                        if (waitQueueItem.WorkItem != null 
                            && (false == waitQueueItem.WorkItem.Complete)
                            && waitQueueItem.WorkItem.IsInRetryMode)
                        {
                            if (printJobWorkItem != null)
                            {
                                ++msg.Retries;
                                if (publish)
                                {
                                    perf.PostResult(new PerformanceMsg(msg));
                                }
                            }
                        }
                        else
                        {
                            if (printJobWorkItem != null)
                            {
                                if (publish)
                                {
                                    if (printJobWorkItem.Complete)
                                    {
                                        ++msg.JobsComplete;
                                        msg.LogTime += printJobWorkItem.LogTime;
                                        msg.DeserializeTime 
                                            += printJobWorkItem.DeserialTime;
                                        msg.DbStoreTime += printJobWorkItem.DbTime;
                                    }
                                    ++msg.JobsProcessed;
                                    // Minus one because the finished item is still at the head and
                                    // is dequeued just below.
                                    msg.ItemsInQ = m_queue.Count - 1;
                                    perf.PostResult(new PerformanceMsg(msg));
                                }
                            }

                            try
                            {
                                lock (m_queue)
                                {
                                    m_queue.Dequeue();
                                    if (m_maxQueueSizeInRam > 0)
                                    {
                                        m_currentQueueSize
                                            -= waitQueueItem.WorkItem.DataSize;
                                    }
                                    // Clearing both references ends the inner loop, so Run goes
                                    // back to waiting on the semaphore for the next item.
                                    waitQueueItem.WorkItem = null;
                                    waitQueueItem = null;

                                    // When memory is drained, spill files are replayed oldest
                                    // first, and files that yield no items are skipped. Once none
                                    // remain, file numbering restarts at 1 and spilling is enabled
                                    // again.
                                    if (m_queue.Count == 0)
                                    {
                                        while (m_queue.Count == 0 && m_hdQueue.Count > 0)
                                        {
                                            m_currentQueueSize = 0;
                                            // load the next file from the HD
                                            string nextFile = m_cacheDirectory + m_hdQueue[0];
                                            m_hdQueue.RemoveAt(0);
                                            Load(nextFile);
                                            if (m_hdQueue.Count == 0)
                                            {
                                                // All of the files on the HD have been played back.
                                                // Reset the file number.
                                                m_dataSizeInCurrentFile = 0;
                                                m_jobsInCurrendFile = 0;
                                                m_hdCurrentNumber = 1;
                                                m_losingData = false;
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                DataServiceTrace.TraceError(MsgNum.IDS_CANNOT_REMOVE_JOB_ITEM,
                                DataServiceTrace.CategoryBtSystemService, 
                                    BtStrings.IDS_CANNOT_FIND_JOB_ITEM + ": ", ex);
                            }
                        }
                    }
                }
            }
            catch (System.Threading.ThreadInterruptedException) { }
            catch (System.Threading.ThreadAbortException) {}
            return;
        }

        public void Save()
        {
            // File number 0 sorts before every spill file, so jobs.0000000000.eds is replayed
            // before jobs.0000000001.eds by Load.
            Save(m_cacheDirectory + m_hdFileName + "." + (0).ToString("D10") + ".eds");
        }

        public void Save(string fileName)
        {
            Exception saveException = null;
            lock (m_queue)
            {
                if (m_queue.Count > 0)
                {
                    try
                    {
                        // Create overwrites an earlier save file of the same name; nothing is
                        // written when the queue is empty.
                        Stream stream = File.Open(fileName, FileMode.Create);
                        BinaryFormatter formatter = new BinaryFormatter();

                        foreach (WaitQueueItem item in m_queue)
                        {
                            formatter.Serialize(stream, item);
                        }

                        stream.Close();
                        // After the queue is cleared, the following loop takes every remaining
                        // semaphore count without blocking, so Run does not wake for items that
                        // are now on disk.
                        m_queue.Clear();
                        m_currentQueueSize = 0;
                        while (m_workWaiting.WaitOne(0, false)) ;
                    }
                    catch (Exception ex)
                    {
                        saveException = ex;
                    }
                }
            }
            if (saveException != null)
            {
                DataServiceTrace.TraceError(MsgNum.IDS_CANNOT_SAVE_JOB_QUEUE, 
                    DataServiceTrace.CategoryBtSystemService,
                    BtStrings.IDS_AN_ERROR_OCCURRED_WHILE_SAVING_THE_JOB_QUEUE + ": ",
                    saveException);
            }
        }

        /// <summary>
        /// Rebuilds the spill-file list from the cache directory and sets the next file number past
        /// the highest one found. It then loads files into memory until one yields items, and
        /// traces any failure after the lock is released.
        /// </summary>
        public void Load()
        {
            Exception loadException = null;
            lock (m_queue)
            {
                try
                {
                    m_hdQueue.Clear();
                    m_jobsInCurrendFile = 0;
                    m_hdCurrentNumber = 1;

                    DirectoryInfo dirInfo = new DirectoryInfo(m_cacheDirectory);
                    FileInfo[] fileArray
                        = dirInfo.GetFiles(m_hdFileName + ".*.eds");
                    if (fileArray.Length > 0)
                    {
                        // Sort the messages by their number.  This may be 
                        // overkill since the files should already be in the 
                        // correct order but who knows what might have happened 
                        // to them when they were saved?
                        foreach (FileInfo fi in fileArray)
                        {
                            m_hdQueue.Add(fi.Name);
                        }
                        // With fixed ten-digit numbers, string sorting matches numeric order, so
                        // the saved file 0 comes first.
                        m_hdQueue.Sort();
                        // Reads the ten digits after the prefix and dot of the last name; if the
                        // highest file is jobs.0000000004.eds, new spill files start at 5.
                        m_hdCurrentNumber = System.Convert.ToUInt32(m_hdQueue[m_hdQueue.Count - 1]
                                                                                .Substring(m_hdFileName.Length + 1, 10)) + 1;

                        while (m_queue.Count == 0 && m_hdQueue.Count > 0)
                        {
                            Load(m_cacheDirectory + m_hdQueue[0]);
                            m_hdQueue.RemoveAt(0);
                        }
                    }
                }
                catch (Exception ex)
                {
                    loadException = ex;
                }
            }
            if (loadException != null)
            {
                DataServiceTrace.TraceError(MsgNum.IDS_CANNOT_LOAD_JOB_QUEUE,
                    DataServiceTrace.CategoryBtSystemService,
                    BtStrings.IDS_AN_ERROR_OCCURRED_WHILE_LOADING_THE_JOB_QUEUE + ": ",
                    loadException);
            }
        }

        /// <summary>
        /// Reads every item of one file into the empty in-memory queue and deletes the file; does
        /// nothing when items are already queued or the file is missing.
        /// </summary>
        public void Load(string fileName)
        {
            Exception loadException = null;
            Exception fileDeleteException = null;
            lock (m_queue)
            {
                if (m_queue.Count == 0 && File.Exists(fileName))
                {
                    try
                    {
                        Stream stream = File.Open(fileName, FileMode.Open);
                        BinaryFormatter formatter = new BinaryFormatter();
                        // The binder limits which types the file may produce; see QueueFileBinder.
                        formatter.Binder = new QueueFileBinder();
                        try
                        {
                            m_currentQueueSize = 0;
                            // Reads items until Deserialize throws. A SerializationException,
                            // raised at the end of the stream or by the binder, ends the read
                            // quietly, while other exceptions are traced.
                            while (true)
                            {
                                WaitQueueItem item = (WaitQueueItem)formatter.Deserialize(stream);
                                // Callback is not serialized, so it is rebuilt from the restored
                                // work item.
                                item.Callback = item.WorkItem.GetCallback();
                                m_currentQueueSize += item.WorkItem.DataSize;
                                m_queue.Enqueue(item);
                            }
                        }
                        catch (SerializationException) { }
                        catch (Exception ex)
                        {
                            loadException = ex;
                        }
                        if (m_queue.Count > 0)
                        {
                            // One semaphore count per loaded item, matching the single Release per
                            // item in QueueUserWorkItem.
                            m_workWaiting.Release(m_queue.Count);
                        }
                        stream.Close();
                        // The file is deleted once read, including after a read that stopped on an
                        // exception. A failure to open or delete the file is traced as
                        // fileDeleteException.
                        File.Delete(fileName);
                    }
                    catch (Exception ex)
                    {
                        fileDeleteException = ex;
                    }
                }
            }
            if (loadException != null)
            {
                DataServiceTrace.TraceErrorNoDb(MsgNum.IDS_CANNOT_LOAD_JOB_QUEUE_FILE,
                    BtStrings.IDS_AN_ERROR_OCCURRED_WHILE_LOADING_THE_JOB_QUEUE, loadException);
            }
            if (fileDeleteException != null)
            {
                DataServiceTrace.TraceErrorNoDb(MsgNum.IDS_CANNOT_DELETE_JOB_QUEUE_FILE,
                    BtStrings.IDS_AN_ERROR_OCCURRED_WHILE_LOADING_THE_JOB_QUEUE, fileDeleteException);
            }
        }
        #endregion
    }
}
