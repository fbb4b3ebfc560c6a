/*
 * Tracks outstanding requests by Guid and raises IdleTimeout once the map has stayed empty for a
 * whole timer interval. The timer is created stopped. It starts counting only when Remove takes
 * out the last entry or ResetTimer is called on an empty map. Adding to an empty map stops it, and
 * the Elapsed handler checks again that the map is empty before raising the event. Every member
 * locks the dictionary, and exceptions are only written to debug output.
 */
using System;
using System.Collections.Generic ;
using System.Timers;

namespace Seagull.BtSystem.Server
{
	public class BtRequestsController<T> where T:class 
	{
		public event EventHandler IdleTimeout;

		/// <summary>
		/// Holds the outstanding requests and is also the lock object for every member, including
		/// the timer callback.
		/// </summary>
		private Dictionary<Guid, T> m_requests = new Dictionary<Guid,T>();
		private System.Timers.Timer m_idleTimer;
		/// <summary>
		/// Interval in milliseconds for System.Timers.Timer; the constructor always overwrites this
		/// value.
		/// </summary>
		private double m_timeout = 60000; //ms
		private bool m_useTimeout = true;

		public BtRequestsController(double idleTimeout)
		{
			m_timeout = idleTimeout;
			// For example, an idleTimeout of 0 or -1 disables timing, and m_idleTimer stays null;
			// Add, Remove and Clear then skip the timer.
			m_useTimeout = m_timeout > 0;

			if(m_useTimeout)
			{
				m_idleTimer = new System.Timers.Timer(m_timeout);
				m_idleTimer.Elapsed += new ElapsedEventHandler(m_idleTimer_Elapsed);
			}
		}

		public void Add(Guid requestGuid, T value)
		{
			lock(m_requests)
			{
				try
				{
					// Only the change from empty to one entry touches the timer; other errors,
					// such as a duplicate Guid in Add, go to the catch and are only traced.
					if(m_useTimeout && m_requests.Keys.Count == 0)
					{
						// stop idle timer while the is at least 1 client using this server
						m_idleTimer.Stop();
					}
					m_requests.Add(requestGuid, value);
				}
				catch(Exception)
				{
					System.Diagnostics.Debug.WriteLine(String.Format("can not Add: {0} to m_requests {1}", requestGuid, value));
				}
			}
		}

		public void Remove(Guid requestGuid)
		{
			lock(m_requests)
			{
				try
				{
					// An unknown Guid is ignored, so the timer restarts only when the last real
					// entry is removed.
					if(m_requests.ContainsKey(requestGuid))
					{
						m_requests.Remove(requestGuid);
						if(m_useTimeout && m_requests.Keys.Count == 0)
						{
							// restart idle timer while there is nobody using this server 
							m_idleTimer.Start();
						}
					}
				}
				catch(Exception)
				{
					System.Diagnostics.Debug.WriteLine(String.Format("can not Remove: {0} from m_requests", requestGuid));
				}
			}
		}

		public void Clear()
		{
			lock(m_requests)
			{
				try
				{
					m_requests.Clear();
					// Clear stops the timer rather than starting it, so after Clear only
					// ResetTimer starts the countdown again.
					if(m_useTimeout)
					{
						m_idleTimer.Stop();
					}
				}
				catch(Exception)
				{
					System.Diagnostics.Debug.WriteLine("can not Clear m_requests");
				}
			}
		}

		public T Get(Guid requestGuid)
		{
			// Null doubles as the "not found" result, which is why T is constrained to class.
			T result = null;
			lock(m_requests)
			{
				try
				{
					m_requests.TryGetValue(requestGuid, out result);
				}
				catch(Exception)
				{
					System.Diagnostics.Debug.WriteLine(String.Format("can not Get: from m_requests {0}", requestGuid));
				}
			}
			return result;
		}

		public bool Contains(Guid requestGuid)
		{
			bool result = false;
			lock(m_requests)
			{
				try
				{
					result = m_requests.ContainsKey(requestGuid);
				}
				catch(Exception)
				{
					System.Diagnostics.Debug.WriteLine(String.Format("can not find: {0} in m_requests", requestGuid));
				}
			}
			return result;
		}

		/// <summary>
		/// Restart idle timer if there is nobody using this server 
		/// </summary>
		public void ResetTimer()
		{
			lock(m_requests)
			{
				try
				{
					// Stop followed by Start restarts the full interval from now; while any
					// request is pending, the call does nothing.
					if(m_requests.Keys.Count == 0)
					{
						m_idleTimer.Stop();
						m_idleTimer.Start();
					}
				}
				catch(Exception)
				{
					System.Diagnostics.Debug.WriteLine(String.Format("can not ResetTimer: m_requests {0}", m_requests.Count));
				}
			}
		}

		private void m_idleTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			lock(m_requests)
			{
				try
				{
					// Checked again under the lock because an Add may have raced the Elapsed
					// event; stopping first keeps the auto-resetting timer from raising the event
					// again.
					if(m_requests.Keys.Count == 0)
					{
						m_idleTimer.Stop();
						IdleTimeout(this, null);
					}
				}
				catch(Exception)
				{
					System.Diagnostics.Debug.WriteLine("idleTimer_Elapsed");
				}
			}
		}
	}
}
