#region Usings

// third components
using NLog.Targets;
using NLayout = NLog.Layouts;
using NTargets = NLog.Targets;

// system

#endregion

namespace Seagull.Framework.Logging.Targets
{
    /// <summary>
    /// Creates a log target used to send log events to the win32 OutputDebugString method
    /// </summary>
    public class LoggerOutputDebugStringLogTarget : LoggerTarget
    {
        public LoggerOutputDebugStringLogTarget() : base()
        {
            this.Name = "OutputDebugStringTarget";
        }

        public override Target CreateTarget()
        {
            // Each call builds a new NLog target that takes the layout this object holds at that
            // moment.
            var target = new OutputDebugStringTarget();
            target.Layout = base.Layout;

            return target;
        }
    }
}
