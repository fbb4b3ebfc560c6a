namespace Seagull.Framework.Logging.Targets
{
    using NLog.Targets;

    /// <summary>
    /// A log target the program adds through LoggerConfiguration.Targets. CreateTarget builds the
    /// NLog target; LowestLogLevel is the least severe level it receives.
    /// </summary>
    public abstract class LoggerTarget
    {
        protected LoggerTarget()
        {
            Layout = "${longdate} ${level:uppercase=true} ${logger} ${message}";
            LowestLogLevel = LogLevel.Trace;
        }

        public string Name { get; set; }

        public string Layout { get; set; }

        public LogLevel LowestLogLevel { get; set; }

        public abstract Target CreateTarget();
    }
}
