namespace Seagull.Framework.Threading
{
    #region Usings

    using System;

    #endregion

    /// <summary>
    ///  Countdown defined for a specific time span.
    /// </summary>
    public class CountdownInterval
    {
        /// <summary>
        /// The expiry moment is taken from local DateTime.Now, so changing the system clock moves
        /// it.
        /// </summary>
        DateTime _expireTime;
        bool _expired;

        /// <summary>
        /// Gets a value indicating whether the interval expired (test the interval).
        /// </summary>
        /// <value><c>true</c> if expired; otherwise, <c>false</c>.</value>
        public bool Expired { get { return Test(); } }
        /// <summary>
        /// Gets or sets the interval.
        /// </summary>
        /// <value>The interval.</value>
        public TimeSpan Interval { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the interval is reseted manually or not.
        /// </summary>
        /// <value><c>true</c> if [manual reset]; otherwise, <c>false</c>.</value>
        public bool ManualReset { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CountdownInterval"/> class.
        /// </summary>
        /// <param name="interval">The interval.</param>
        /// <param name="manualReset">if set to <c>true</c> [manual reset].</param>
        public CountdownInterval(TimeSpan interval, bool manualReset)
        {
            Interval = interval;
            ManualReset = manualReset;
            // Reset must come after the Interval assignment because it computes the expiry from
            // Interval.
            Reset();
        }

        /// <summary>
        /// Creates a countdown with an interval in hours.
        /// </summary>
        /// <param name="hours">Hours for the interval.</param>
        /// <returns>The corresponding countdown interval.</returns>
        public static CountdownInterval FromHours(double hours)
        {
            // These factories always create auto-reset countdowns.
            return new CountdownInterval(TimeSpan.FromHours(hours), false);
        }

        /// <summary>
        /// Creates a countdown with an interval in minutes.
        /// </summary>
        /// <param name="minutes">Minutes for the interval.</param>
        /// <returns>The corresponding countdown interval.</returns>
        public static CountdownInterval FromMinutes(double minutes)
        {
            return new CountdownInterval(TimeSpan.FromMinutes(minutes), false);
        }

        /// <summary>
        /// Creates a countdown with an interval in seconds.
        /// </summary>
        /// <param name="seconds">Seconds for the interval.</param>
        /// <returns>The corresponding countdown interval.</returns>
        public static CountdownInterval FromSeconds(double seconds)
        {
            return new CountdownInterval(TimeSpan.FromSeconds(seconds), false);
        }

        /// <summary>
        /// Creates a countdown with an interval in millisec.
        /// </summary>
        /// <param name="millisecs">Millisecs for the interval.</param>
        /// <returns>The corresponding countdown interval.</returns>
        public static CountdownInterval FromMilliseconds (double millisecs)
        {
            return new CountdownInterval(TimeSpan.FromMilliseconds(millisecs), false);
        }

        /// <summary>
        /// Test the interval.
        /// </summary>
        /// <returns>true if interval expired, false otherwise</returns>
        public bool Test()
        {
            // Once expired, the flag stays set until Reset, even if the clock moves back. Reading
            // Expired calls this method too, with the same side effects.
            if (!this._expired)
            {
                this._expired = DateTime.Now > this._expireTime;
            }

            var result = this._expired;
            // In auto-reset mode, true is returned once and the next countdown starts from this
            // call, not from the old expiry. Example: a 10 s interval tested at 12 s next expires
            // at 22 s.
            if (result && !this.ManualReset)
            {
                this.Reset();
            }

            return result;
        }

        /// <summary>
        /// Update the countdown interval value.
        /// </summary>
        /// <remarks>Remaining time will be Interval, then Interval - 1 and so on ...</remarks>
        public void Reset()
        {
            this._expired = false;
            // Changing Interval has no effect on a running countdown until this is called.
            this._expireTime = DateTime.Now + this.Interval;
        }

        /// <summary>
        /// Gets the remaining time so far.
        /// </summary>
        /// <returns>Time count before end of the interval</returns>
        public TimeSpan Remaining()
        {
            if (this._expired)
            {
                return TimeSpan.Zero;
            }

            // This is negative once the expiry has passed but Test has not run yet. Example: a 5 s
            // interval read after 7 s gives -2 s.
            return this._expireTime - DateTime.Now;
        }
    }
}
