/*
 * Measures one action run as two spans: the wait from Initialize to Start and the run time from
 * Start to Stop, with local and UTC timestamps for each point. Initialize, Start and Stop change
 * the shared stopwatches and timestamps under one lock. RunTimeStatistics copies them into a
 * snapshot under that same lock, so a reader never sees a half-updated set. The expected order is
 * Initialize (also called by the constructor), then Start, then Stop.
 */
using System;
using System.Diagnostics;

namespace Seagull.Integrations
{
	using System.Threading;

	public class ActionRunStopWatch
	{
		private DateTime _initializedStartDateTime;
		private DateTime _initializedStartDateTimeUtc;
        /// <summary>
        /// Null until Start or Stop is called; Initialize clears them again.
        /// </summary>
        private DateTime? _startDateTime;
		private DateTime? _startDateTimeUtc;
        private DateTime? _stopDateTime;
		private DateTime? _stopDateTimeUtc;

        private readonly Stopwatch _runTimeStopWatch = new Stopwatch();
		private readonly Stopwatch _waitToRunStopWatch = new Stopwatch();

		private object _lock = new object();

		public ActionRunStopWatch()
		{
			this.Initialize();

			// Initialize restarted the wait watch, so stopping and resetting it here keeps the
			// wait at zero for a new instance until Initialize is called again.
			_waitToRunStopWatch.Stop();
			_waitToRunStopWatch.Reset();
		}

		public ActionRunStatistics RunTimeStatistics
		{
			get
			{
				bool lockTaken = false;
				try
				{
					// Monitor.Exit runs in finally only when lockTaken shows the lock was
					// acquired.
					Monitor.Enter(_lock, ref lockTaken);
					return new ActionRunStatistics
					{
						RunTimeMilliseconds = _runTimeStopWatch.ElapsedMilliseconds,
						WaitToRunMilliseconds = _waitToRunStopWatch.ElapsedMilliseconds,
						StartDateTime = _startDateTime,
						StartDateTimeUtc = _startDateTimeUtc,
						StopDateTime = _stopDateTime,
						StopDateTimeUtc = _stopDateTimeUtc,
						InitializedStartDateTime = _initializedStartDateTime,
						InitializedStartDateTimeUtc = _initializedStartDateTimeUtc,
					};
				}
				finally
				{
					if (lockTaken)
						Monitor.Exit(_lock);
				}
			}
		}

		public void Initialize()
		{
			bool lockTaken = false;
			try
			{
				Monitor.Enter(_lock, ref lockTaken);
				_runTimeStopWatch.Reset();
				_waitToRunStopWatch.Restart();
				_startDateTime = null;
				_startDateTimeUtc = null;
				_stopDateTime = null;
				_stopDateTimeUtc = null;
				_initializedStartDateTime = DateTime.Now;
				_initializedStartDateTimeUtc = DateTime.UtcNow;
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(_lock);
			}
		}

		public void Start()
		{
			bool lockTaken = false;
			try
			{
				Monitor.Enter(_lock, ref lockTaken);
				_waitToRunStopWatch.Stop();
				// Restart rather than Start, so a second Start measures from the new start instead
				// of adding to the earlier run time.
				_runTimeStopWatch.Restart();
				_startDateTimeUtc = DateTime.UtcNow;
				_startDateTime = DateTime.Now;
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(_lock);
			}
		}

		public void Stop()
		{
			bool lockTaken = false;
			try
			{
				Monitor.Enter(_lock, ref lockTaken);
				_runTimeStopWatch.Stop();
				_stopDateTimeUtc = DateTime.UtcNow;
				_stopDateTime = DateTime.Now;
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(_lock);
			}
		}
	}
}
