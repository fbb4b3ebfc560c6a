namespace Seagull.Framework.Threading
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Background thread that runs an IThreadWorker (see there for the order of its calls). It
    /// sleeps until one of the added wait handles is signalled or SyncroTimeout runs out, then
    /// calls Execute with TriggeredHandle set to the signalled handle (null after a timeout).
    /// Stop, or the GlobalShutdownEvent, ends it.
    /// </summary>
    public class TemplateThread
    {
        private readonly List<WaitHandle> _waitHandles = new List<WaitHandle>();
        private readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _initialized = new ManualResetEvent(false);
        private Thread _thread;
        private bool _initializeResult;

        public TemplateThread()
        {
            SyncroTimeout = TimeSpan.FromMinutes(1);
        }

        public IThreadWorker Worker { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Longest sleep between two Execute calls; the worker may change it from Execute.
        /// </summary>
        public TimeSpan SyncroTimeout { get; set; }

        /// <summary>
        /// An event shared by several threads: once set, each of them ends.
        /// </summary>
        public WaitHandle GlobalShutdownEvent { get; set; }

        public WaitHandle TriggeredHandle { get; private set; }

        public bool IsAlive
        {
            get { return _thread != null && _thread.IsAlive; }
        }

        /// <summary>
        /// Handles are only waited on, never closed, whether shared with other threads or not.
        /// </summary>
        public void AddWaitHandle(WaitHandle handle, bool shared)
        {
            lock (_waitHandles)
                _waitHandles.Add(handle);
        }

        public bool ShutdownSignaled()
        {
            return _stopEvent.WaitOne(0) || (GlobalShutdownEvent != null && GlobalShutdownEvent.WaitOne(0));
        }

        /// <summary>
        /// Starts the thread and returns the result of the worker's Initialize.
        /// </summary>
        public bool Start()
        {
            if (Worker == null)
                return false;

            _stopEvent.Reset();
            _initialized.Reset();
            _thread = new Thread(Run) { Name = Name, IsBackground = true };
            _thread.Start();
            _initialized.WaitOne();
            return _initializeResult;
        }

        /// <summary>
        /// Returns false when the thread has not ended within the timeout.
        /// </summary>
        public bool Stop(TimeSpan timeout)
        {
            _stopEvent.Set();
            Thread thread = _thread;
            return thread == null || thread == Thread.CurrentThread || thread.Join(timeout);
        }

        private void Run()
        {
            IThreadWorker worker = Worker;
            _initializeResult = Call(() => worker.Initialize(this), worker, false);
            _initialized.Set();

            List<WaitHandle> handles = new List<WaitHandle> { _stopEvent };
            if (GlobalShutdownEvent != null)
                handles.Add(GlobalShutdownEvent);
            int shutdownHandles = handles.Count;
            lock (_waitHandles)
                handles.AddRange(_waitHandles);
            WaitHandle[] waitHandles = handles.ToArray();

            bool running = _initializeResult;
            while (running)
            {
                int index = WaitHandle.WaitAny(waitHandles, SyncroTimeout);
                if (index < shutdownHandles)
                    break;

                TriggeredHandle = index == WaitHandle.WaitTimeout ? null : waitHandles[index];
                running = Call(() => worker.Execute(this), worker, true);
                if (!running && worker.NeedsReset && !ShutdownSignaled())
                    running = Call(() => worker.Reset(this), worker, false);
            }

            Call(() => worker.Shutdown(this), worker, false);
        }

        private static bool Call(Func<bool> step, IThreadWorker worker, bool resultOnException)
        {
            try
            {
                return step();
            }
            catch (Exception ex)
            {
                worker.OnException(ex);
                return resultOnException;
            }
        }
    }
}
