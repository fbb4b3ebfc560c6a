// Stand-in for Caliburn.Micro's coroutine result contract (IResult), which the suite's wizard steps yield.
namespace Caliburn.Micro
{
    using System;

    public class ActionExecutionContext
    {
        public object Target { get; set; }
    }

    public class ResultCompletionEventArgs : EventArgs
    {
        public Exception Error { get; set; }
        public bool WasCancelled { get; set; }
    }

    public interface IResult
    {
        void Execute(ActionExecutionContext context);
        event EventHandler<ResultCompletionEventArgs> Completed;
    }
}
