using System;
using System.Xml.Serialization;
using System.Threading;

namespace BarTender.Services.Integrations.Integrations
{
	/// <summary>
	/// The will trigger when the connection has been idle for a specified amount of time. Useful for the device that 
    /// does not send a TCP/IP termination byte at the end of each stream.
	/// </summary>
	[Serializable]
    [XmlRoot("IdleStreamDataEvent")]
	public class IdleStreamDataEvent : StreamDataEvent
	{
		/// <summary>
		/// Created on the first AppendBuffer call and rearmed on each later one, so it fires only
		/// after IdleUntil passes with no new data.
		/// </summary>
		private Timer _timer;

		/// <summary>
		/// The number of after which the device is considered "idle" and no more data is coming.
		/// </summary>
        [XmlIgnore]
		public TimeSpan IdleUntil { get; set; }

		/// <summary>
		/// The number of milliseconds after which the device is considered "idle" and no more data is coming.
		/// </summary>
        [XmlAttribute]
		public int IdleUntilMilliSeconds
		{
			// Truncates to whole milliseconds; the MaxValue default is far beyond int range, so
			// the cast result for it should not be relied on.
			get
			{
				return (int)IdleUntil.TotalMilliseconds;
			}
			set
			{
				IdleUntil = TimeSpan.FromMilliseconds(value);
			}
		}


		/// <summary>
		/// Default constructor
		/// </summary>
		public IdleStreamDataEvent()
		{
			// MaxValue means the event does not turn idle until a real duration is set.
			IdleUntil = TimeSpan.MaxValue;
		}

		/// <summary>
		/// Constructor with values
		/// </summary>
		/// <param name="ts">The duration of idle time after which the device is considered "idle" and no more data is coming.</param>
		public IdleStreamDataEvent(TimeSpan ts)
		{
			IdleUntil = ts;
		}

		/// <summary>
		/// Constructor with values
		/// </summary>
		/// <param name="milliSeconds">The number of milliseconds after which the device is considered "idle" and no more data is coming.</param>
		public IdleStreamDataEvent(int milliSeconds)
		{
			IdleUntil = TimeSpan.FromMilliseconds(milliSeconds);
		}


		internal override void Initialize()
		{
			if (_timer != null)
			{
				// Stops the pending idle callback so a run from before the reset cannot mark the
				// condition met.
				_timer.Change(Timeout.Infinite, Timeout.Infinite);
			}

			base.Initialize();
		}

		internal override void Reset()
		{
			if ( _timer != null)
			{
				_timer.Change(Timeout.Infinite, Timeout.Infinite);
			}

			base.Reset();
		}

		/// <summary>
		/// Due time for the timer; TimeSpan.MaxValue means never idle, which the timer takes as infinite.
		/// </summary>
		private TimeSpan IdleDueTime()
		{
			return IdleUntil == TimeSpan.MaxValue ? TimeSpan.FromMilliseconds(Timeout.Infinite) : IdleUntil;
		}

		internal override void AppendBuffer(char[] arrayIn, int numberOfChars)
		{
			if (_timer == null)
			{
				// The callback runs on a thread-pool thread; it signals waiters and sets
				// ConditionMet without taking the buffer lock.
				_timer = new Timer(delegate
				{
					// Time's up! That must be all the data.
					DataArrivedEvent.Set();
					ConditionMet = true;
				},
				null, IdleDueTime(), TimeSpan.FromMilliseconds(Timeout.Infinite));
			}
			else
			{
				// A zero or infinite period makes the timer fire once per quiet spell instead of
				// repeating.
				_timer.Change(IdleDueTime(), TimeSpan.FromMilliseconds(Timeout.Infinite));
			}

			lock (StringBuffer)
			{
				StringBuffer.Append(arrayIn, 0, numberOfChars);
			}
		}

		internal override bool ProcessData(bool bIsConnected)
		{
			lock (StringBuffer)
			{
				if (StringBuffer.Length > 0)
				{
					StringRead.Append(StringBuffer);
					StringBuffer.Clear();
				}
			}

			// Reports completion only once the idle time has passed and the connection is still
			// open.
			return ConditionMet ? bIsConnected : false;
		}
	}
}
