// Stands in for Windows PowerShell 5.1's System.Management.Automation (runspaces and pipelines), a
// Windows-only host that no served package provides for .NET Framework (PowerShellStandard.Library
// lacks the pipeline API). There is no PowerShell engine here: opening a runspace fails as it does on
// a Windows machine where Windows PowerShell is not installed.
using System.Collections.ObjectModel;

namespace System.Management.Automation
{
    /// <summary>An object a pipeline writes.</summary>
    public class PSObject
    {
        private readonly object _baseObject;

        public PSObject(object obj)
        {
            _baseObject = obj;
        }

        public override string ToString()
        {
            return _baseObject == null ? string.Empty : _baseObject.ToString();
        }
    }
}

namespace System.Management.Automation.Runspaces
{
    public enum PipelineState
    {
        Stopped,
        Completed,
        Failed
    }

    public sealed class PipelineStateInfo
    {
        internal PipelineStateInfo(PipelineState state, Exception reason)
        {
            State = state;
            Reason = reason;
        }

        public PipelineState State { get; private set; }

        public Exception Reason { get; private set; }
    }

    public sealed class PipelineStateEventArgs : EventArgs
    {
        internal PipelineStateEventArgs(PipelineStateInfo info)
        {
            PipelineStateInfo = info;
        }

        public PipelineStateInfo PipelineStateInfo { get; private set; }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace()
        {
            return new Runspace();
        }
    }

    public class Runspace : IDisposable
    {
        internal Runspace()
        {
        }

        /// <summary>Fails: no PowerShell engine is installed.</summary>
        public void Open()
        {
            throw new PlatformNotSupportedException("Windows PowerShell is not installed on this machine.");
        }

        public Pipeline CreatePipeline(string command)
        {
            throw new InvalidOperationException("The runspace is not open.");
        }

        public void Dispose()
        {
        }
    }

    public abstract class Pipeline : IDisposable
    {
        public event EventHandler<PipelineStateEventArgs> StateChanged;

        public abstract CommandCollection Commands { get; }

        public abstract PipelineReader<PSObject> Output { get; }

        public abstract PipelineReader<object> Error { get; }

        public abstract PipelineWriter Input { get; }

        public abstract PipelineStateInfo PipelineStateInfo { get; }

        public abstract void InvokeAsync();

        public abstract void StopAsync();

        public abstract void Dispose();
    }

    public class CommandCollection : Collection<string>
    {
    }

    public abstract class PipelineReader<T>
    {
        public abstract event EventHandler DataReady;

        public abstract Collection<T> NonBlockingRead();
    }

    public abstract class PipelineWriter
    {
        public abstract void Close();
    }
}
