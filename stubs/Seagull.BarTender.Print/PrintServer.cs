// Stand-in for the label engine SDK's print server (Seagull.BarTender.PrintServer): a task manager that keeps its
// engines and task queue. Each engine here is a worker thread of this process that takes the queued tasks in turn and
// runs them to their result; the engine program itself is a host that is not rebuilt.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Seagull.BarTender.PrintServer.RestartSchedule;

namespace Seagull.BarTender.PrintServer
{
    public enum TaskStatus { None, Pending, Complete, Fail, Error, Aborted, ForcefullyAborted, Completed = Complete }

    public enum VisibleWindows { None, All, InteractiveDialogs, StartingLabelDialogOnly }

    public class EngineSettings
    {
        public int OpenDocumentLimit { get; set; }
        public int OpenDocumentIdleTime { get; set; }
        public int OpenDocumentRefreshTime { get; set; }
        public bool StartOnDemand { get; set; }
        public bool DynamicEngineScaling { get; set; }
        public int MaxDynamicEngines { get; set; }
        public int IdleShutdownTimeout { get; set; }
        public IntPtr ParentWindow { get; set; }
        public uint DesktopHeapSize { get; set; }
    }

    /// <summary>Thrown by Start when the recoverable queue can't be opened.</summary>
    public class RecoverableQueueException : Exception
    {
        public RecoverableQueueException(string message) : base(message)
        {
        }
    }

    public class TaskManager
    {
        public TaskManager()
        {
            TaskQueue = new TaskQueue();
            TaskEngines = new TaskEngines();
            RestartSchedule = new EngineRestartSchedule();
        }

        public TaskQueue TaskQueue { get; private set; }

        public TaskEngines TaskEngines { get; private set; }

        public EngineRestartSchedule RestartSchedule { get; private set; }

        public void Start(int numberOfEngines)
        {
            Start(numberOfEngines, new EngineSettings());
        }

        /// <summary>
        /// Starts the engines. A recoverable queue keeps its tasks in the machine's message queue service, which this
        /// stand-in does not have: asking for one throws RecoverableQueueException.
        /// </summary>
        public void Start(int numberOfEngines, EngineSettings settings)
        {
            if (TaskQueue.Recoverable)
            {
                throw new RecoverableQueueException(string.Format("The recoverable queue {0} could not be opened: no message queue service.", TaskQueue.RecoverableQueueName));
            }
            for (int i = 0; i < numberOfEngines; i++)
            {
                var engine = new TaskEngine(TaskQueue);
                TaskEngines.Add(engine);
                engine.Start();
            }
        }

        /// <summary>Stops the engines, waiting up to timeout milliseconds for each running task.</summary>
        public void Stop(int timeout, bool forceTerminate)
        {
            foreach (var engine in TaskEngines)
            {
                engine.Stop(timeout, forceTerminate);
            }
            TaskEngines.Clear();
        }

        /// <summary>Raised when an engine fails outside a task.</summary>
        public event EventHandler<EngineErrorEventArgs> ErrorOccurred;

        public void AbortTask(Tasks.Task task)
        {
            task.Abort();
        }
    }

    public class TaskQueue
    {
        private readonly BlockingCollection<Tasks.Task> _tasks = new BlockingCollection<Tasks.Task>();

        public bool Recoverable { get; set; }

        public string RecoverableQueueName { get; set; }

        public bool IsPaused { get; private set; }

        public void Resume() { IsPaused = false; }

        public void QueueTask(Tasks.Task task)
        {
            task.Status = TaskStatus.Pending;
            _tasks.Add(task);
        }

        internal bool TryTake(out Tasks.Task task, CancellationToken cancel)
        {
            try
            {
                return _tasks.TryTake(out task, Timeout.Infinite, cancel);
            }
            catch (OperationCanceledException)
            {
                task = null;
                return false;
            }
        }
    }

    public class TaskEngine
    {
        private readonly TaskQueue _queue;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private Thread _thread;

        internal TaskEngine(TaskQueue queue)
        {
            _queue = queue;
            ResponsiveTimeout = TimeSpan.FromMinutes(1);
        }

        public TimeSpan ResponsiveTimeout { get; set; }

        public VisibleWindows VisibleWindows { get; set; }

        public bool IsAlive { get { return _thread != null && _thread.IsAlive; } }

        internal void Start()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "Print engine" };
            _thread.Start();
        }

        internal void Stop(int timeout, bool forceTerminate)
        {
            _stop.Cancel();
            if (!_thread.Join(timeout < 0 ? Timeout.Infinite : timeout) && forceTerminate)
            {
                _thread.Abort();
            }
        }

        /// <summary>
        /// Ends the engine's process, which the task manager replaces by a fresh one. The stand-in's engine keeps no
        /// state between tasks, so its thread goes on as that fresh engine.
        /// </summary>
        public void Terminate()
        {
        }

        private void Run()
        {
            Tasks.Task task;
            while (_queue.TryTake(out task, _stop.Token))
            {
                task.Execute(this);
            }
        }
    }

    public class TaskEngines : IEnumerable<TaskEngine>
    {
        private readonly List<TaskEngine> _engines = new List<TaskEngine>();

        public int Count { get { lock (_engines) return _engines.Count; } }

        public int AliveCount { get { lock (_engines) return _engines.Count(e => e.IsAlive); } }

        internal void Add(TaskEngine engine) { lock (_engines) _engines.Add(engine); }

        internal void Clear() { lock (_engines) _engines.Clear(); }

        public IEnumerator<TaskEngine> GetEnumerator() { lock (_engines) return _engines.ToList().GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace Seagull.BarTender.PrintServer.RestartSchedule
{
    using System;

    public enum RestartType { AfterEachCommand, Timed, OnlyOnFailure }

    /// <summary>When the engines are restarted; the stand-in's engines keep no state between tasks.</summary>
    public class EngineRestartSchedule
    {
        public RestartType Type { get; set; }

        public TimeSpan Duration { get; set; }
    }
}
