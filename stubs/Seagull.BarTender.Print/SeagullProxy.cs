// Stand-in for the label engine SDK's licensed task manager start (Seagull.BarTender.PrintServer.SeagullProxy) and the
// task/engine event arguments. The engines start only with a licence key that the native key manager accepts; this
// machine has no key manager and no licence, so Start always refuses with LicenseException.
using System;
using Seagull.BarTender.Print;

namespace Seagull.BarTender.Print
{
    public class LicenseException : Exception
    {
        public LicenseException(string message) : base(message)
        {
        }
    }
}

namespace Seagull.BarTender.PrintServer
{
    public class SeagullProxy
    {
        private readonly TaskManager _taskManager = new TaskManager();

        public TaskManager TaskManager { get { return _taskManager; } }

        /// <summary>The product's encrypted licence key string; none is installed here.</summary>
        protected string Internal { get { return string.Empty; } }

        protected void Start(int numberOfTaskEngines, string accessCode, string authorization, string licenseKey)
        {
            throw new LicenseException("The print engines could not be started: no valid licence key.");
        }
    }

    public class EngineErrorEventArgs : EventArgs
    {
        public EngineErrorEventArgs(Exception exception) { Exception = exception; }

        public Exception Exception { get; private set; }
    }
}

namespace Seagull.BarTender.PrintServer.Tasks
{
    public class TaskEventArgs : EventArgs
    {
        public TaskEventArgs(Tasks.Task task) { }

        public TaskEventArgs(Tasks.Task task, TaskEngine taskEngine) : this(task) { TaskEngine = taskEngine; }

        /// <summary>The engine that ran the task.</summary>
        public TaskEngine TaskEngine { get; private set; }
    }
}

namespace Seagull.BarTender.PrintServer.Export
{
    /// <summary>Namespace of the SDK's export tasks, named by the callers' using lines.</summary>
    internal static class ExportNamespace
    {
    }
}

namespace Seagull.BarTender.PrintServer.Core
{
    /// <summary>Namespace of the SDK's engine core, named by the callers' using lines.</summary>
    internal static class CoreNamespace
    {
    }
}
