using System;
using System.Threading;
using Seagull.BtSystem.Network;
using System.Timers;
using Seagull.BarTender.Print;
using Seagull.BtSystem.Support;
using Seagull.BtSystem.Diagnostics;
using Seagull.BtSystem.DataAccess;
using Seagull.BtSystem.BtStringResources;
using Seagull.BarTender.PrintServer.Export;
using Seagull.BarTender.PrintServer.Tasks;

namespace Seagull.BtSystem.Server
{
    /// <summary>
    /// Stores a BarTender XML script for usage by <see cref="BtEngines.Execute"/>. Also contains information
    /// about whether the job is completed, executing, etc. This information is useful in running the script.
    /// </summary>
    public class BtRequest
    {
        /// <summary>
        /// Determines whether the XML script is currently being executed. This 
        /// information is useful when aborting a request.
        /// </summary>
        public bool Executing
        {
            get
            {
                lock (m_lock)
                {
                    return m_executing;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_executing = value;
                }
            }
        }

        /// <summary>
        /// Determines whether the XML script has been completed executing. This
        /// information is useful in polling.
        /// </summary>
        public bool Completed
        {
            get
            {
                lock (m_lock)
                {
                    return m_completed;
                }
            }
            set
            {
                lock (m_lock)
                {
                    // Completed can only move from false to true. Setting it to false is ignored,
                    // and setting it stops the timeout timer.
                    if (value)
                    {
                        m_completed = value;
                        if(m_timer != null)
                        {
                            m_timer.Stop();
                        }
                    }
                }
            }
        }
		
        /// <summary>
        /// Determines whether this <see cref="BtRequest"/> has timed out.
        /// </summary>
        public bool TimedOut
        {
            get 
            {
                lock (m_lock)
                {
                    return m_timedOut;
                }
            }
        }

        /// <summary>
        /// Gets the submitted XML script. 
        /// </summary>
        public string Xml
        {
            get
            {
                lock (m_lock)
                {
                    return m_xml;
                }
            }
        }

        /// <summary>
        /// Gets the request return value from a request.
        /// </summary>
        public BtRequestResult Result
        {
            get 
            {
                lock (m_lock)
                {
                    return m_result;
                }
            }
        }
        BtRequestResult m_result = new BtRequestResult();

		
        #region fields

        string m_xml;
        bool m_executing;
        bool m_completed;
        bool m_timedOut;
        System.Timers.Timer m_timer;
        protected object m_lock = new object();

        #endregion

        /// <summary>
        /// Constructs a new instance of BtRequest.
        /// </summary>
        /// <param name="xml">The BarTender XML script to use for a request.</param>
        public BtRequest(string xml)
        {
            m_xml = xml;

            ServiceProperties _serviceProperties = ServiceProperties.Instance;

            // A zero or negative RequestTimeout means no timer, so this request never sets
            // TimedOut on its own.
            if (_serviceProperties.DataServiceSettings.RequestTimeout > 0)
            {
                // The timer starts when the request is built, not when it begins executing. Time
                // spent waiting for the execute lock or for engine start-up counts against the
                // timeout.
                m_timer = new System.Timers.Timer((double)_serviceProperties.DataServiceSettings.RequestTimeout);
                m_timer.Elapsed += new ElapsedEventHandler(m_timer_Elapsed);
                m_timer.Start();
            }
        }

        /// <summary>
        /// Determines whether this request is completed or timed out.
        /// </summary>
        /// <returns>True if this request is completed or timed out, otherwise false.</returns>
        public bool IsCompleted()
        {
            lock (m_lock)
            {
                return m_completed || m_timedOut;
            }
        }

        #region timer event handler
        void m_timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (m_lock)
            {
                // The timer is stopped under the lock so it cannot fire again. TimedOut stays true
                // even if the task completes later.
                m_timer.Stop();
                m_timedOut = true;
            }
        }
        #endregion
    }

    /// <summary>
    /// The xml scripting task allows users to execute well-formed XML scripts from third-parties. 
    /// Using XML scripting, you can printing documents, control settings, learn information about the engine, 
    /// abort print jobs and exchange data with another process. 
    /// XML scripting supports the full functionality of the Print Engines, including customization of print 
    /// jobs and software settings. 
    /// </summary>
    public class BtRequestSdk : BtRequest
    {
        XMLScriptTask m_task;
        /// <summary>
        /// Gets the XML script task of this request.
        /// </summary>
        public XMLScriptTask Task
        {
            get 
            {
                lock (m_lock)
                {
                    return m_task;
                }
            }
        }

        /// <summary>
        /// Constructs a new instance of BtRequestSdk;
        /// </summary>
        /// <param name="xml"></param>
        public BtRequestSdk(string xml)
            : base(xml)
        {
			bool createMessages= true;
            // The task is created with message collection turned on, which GetTaskMessages depends
            // on to build the result.
            m_task = new XMLScriptTask(xml, XMLSourceType.String, createMessages);
            m_task.Completed += new EventHandler<TaskEventArgs>(m_task_OnCompletedEvent);
        }

        void m_task_OnCompletedEvent(object senderTask, TaskEventArgs taskEventArgs)
        {
            // This is raised by the task when it finishes. It marks the request completed and
            // stops its timeout timer.
            Completed = true;
        }
    }
}
