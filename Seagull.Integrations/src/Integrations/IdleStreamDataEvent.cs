using System;
using System.Threading;
using System.Xml.Serialization;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// IDLE: Evaluate to true if no data is received for the period specified.
    /// <para>Patterns:(IDLE_delay):</para>
    /// <para>eg: If no data is received for 5 seconds (IDLE(5)).</para>
    /// <para>eg: No data for 20 minutes (IDLE(20m)).</para>
    /// <para>eg: No data for 2 hrs (IDLE(2h)).</para>
    /// </summary>
    [Serializable]
    [XmlRoot("IdleStreamDataEvent")]
    public class IdleStreamDataEvent : StreamDataEvent
    {
        /// <summary>
        /// Created on the first appended buffer and rearmed on each later one, so it fires only
        /// after IdleUntil passes with no new input.
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Gets or sets the time span of idle.
        /// </summary>
        [XmlIgnore]
        public TimeSpan IdleUntil { get; set; }

        /// <summary>
        /// Gets or sets the time span of idle in millisecond.
        /// <para> <see cref="IdleUntil">IdleUntil's</see> <see cref="TimeSpan.TotalMilliseconds"/>.</para>
        /// </summary>
        [XmlAttribute()]
        public int IdleUntilMilliSeconds
        {
            // Truncates to whole milliseconds; a span above about 24.8 days, such as the default
            // TimeSpan.MaxValue, does not fit an int.
            get { return (int)IdleUntil.TotalMilliseconds; }
            set { IdleUntil = TimeSpan.FromMilliseconds(value); }
        }

        #region constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public IdleStreamDataEvent()
        {
            // With no span given, the event never goes idle until IdleUntil is set.
            IdleUntil = TimeSpan.MaxValue;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="ts">Idle time span</param>
        public IdleStreamDataEvent(TimeSpan ts)
        {
            IdleUntil = ts;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="milliSeconds">Idle ms</param>
        public IdleStreamDataEvent(int milliSeconds)
        {
            IdleUntil = TimeSpan.FromMilliseconds(milliSeconds);
        }

        #endregion

        #region methods
        /// <summary>
        /// Initialization
        /// </summary>
        internal override void Initialize()
        {
            // Disarms a pending timer so a callback from an earlier run cannot mark the condition
            // met after re-initialization.
            if (_timer != null)
                _timer.Change(-1, -1);
            base.Initialize();
        }

        /// <summary>
        /// Reset data
        /// </summary>
        internal override void Reset()
        {
            // Same disarm as Initialize, so a reset event does not report idle from stale input.
            if (_timer != null)
                _timer.Change(-1, -1);
            base.Reset();
        }

        /// <summary>
        /// Due time for the timer; TimeSpan.MaxValue means never idle, which the timer takes as infinite.
        /// </summary>
        private TimeSpan IdleDueTime()
        {
            return IdleUntil == TimeSpan.MaxValue ? TimeSpan.FromMilliseconds(Timeout.Infinite) : IdleUntil;
        }

        /// <summary>
        /// Append the current buffer data into stringbuffer
        /// </summary>
        /// <param name="arrayIn">buffer</param>
        /// <param name="numberOfChars">length of data in buffer</param>
        internal override void AppendBuffer(char[] arrayIn, int numberOfChars)
        {
            // Each call pushes the single due time out to IdleUntil again; the period is infinite,
            // so the callback runs at most once per arming.
            if (_timer == null)
                _timer = new Timer(_ =>
                    {
                        // Runs on a thread-pool thread; waiters wake on DataArrivedEvent, while
                        // ProcessData reads ConditionMet.
                        DataArrivedEvent.Set();
                        ConditionMet = true;
                    }, null, IdleDueTime(), TimeSpan.FromMilliseconds(Timeout.Infinite));
            else
                _timer.Change(IdleDueTime(), TimeSpan.FromMilliseconds(Timeout.Infinite));

            // Locked because AppendBuffer and ProcessData may run on different threads and both
            // touch StringBuffer.
            lock (StringBuffer)
                StringBuffer.Append(arrayIn, 0, numberOfChars);
        }

        /// <summary>
        /// Process stream data.
        /// </summary>
        /// <param name="bIsConnected">Does the printer is connect.</param>
        /// <returns>True if event matches.</returns>
        internal override bool ProcessData(bool bIsConnected)
        {
            // Moves pending input into StringRead under the same lock, so no chars are lost
            // between append and clear.
            lock (StringBuffer)
            {
                if (StringBuffer.Length != 0)
                {
                    StringRead.Append(StringBuffer);
                    StringBuffer.Clear();
                }
            }
            // Matches only when the idle period has passed and the printer is connected; idle
            // while disconnected reports false.
            return ConditionMet ? bIsConnected : false;
        }
        #endregion
    }
}
