/*
 * Reports work progress to a BackgroundWorker through one shared instance. Callers attach a
 * worker, then call Start to zero the counter. They then advance the counter by amounts, by
 * absolute values or by percentages of MaximumProgress. Each change is turned into a whole
 * percent, clamped to 1–99, and forwarded to the worker with any user state. Nothing is sent while
 * SilentMode is on or no worker is attached.
 */
using System.ComponentModel;

namespace Seagull.BtSystem.Wizard.LogDb.Common
{
    class ProgressReporter
    {
        /// <summary>
        /// Created once by the static constructor; the protected constructor keeps outside code
        /// from making further instances except through subclasses.
        /// </summary>
        private static ProgressReporter m_Instance;

        public static ProgressReporter Instance
        {
            get
            {
                return m_Instance;
            }
        }

        static ProgressReporter()
        {
            m_Instance = new ProgressReporter();
        }

        private int m_currentProgress;
        private int m_maximumProgress = 100;

        private bool m_bSilentMode = false;

        private BackgroundWorker m_worker;

        protected ProgressReporter()
        {
            Reset();
        }

        public int MaximumProgress
        {
            get
            {
                return m_maximumProgress;
            }
            set
            {
                m_maximumProgress = value;
            }
        }

        public bool SilentMode
        {
            get { return m_bSilentMode; }
            set { m_bSilentMode = value; }
        }

        public void Start()
        {
            Reset();
            ReportProgress(null);
        }

        public void Start(object userState)
        {
            Reset();
            ReportProgress(userState);
        }

        public void IncreaseProgressBy(int amount, object userState)
        {
            //Increase the current amount read...
            m_currentProgress += amount;
            ReportProgress(userState);
        }

        public void SetProgressTo(int iValue, object userState)
        {
            m_currentProgress = iValue;
            ReportProgress(userState);
        }

        public void SetProgressToPercent(double percent, object userState)
        {
            //Determine what currentProgress should be based off the perentage set forth
            double calculatedProgress = (percent / 100) * m_maximumProgress;

            // The cast truncates: 33.3 percent of a maximum of 100 gives 33.3, which is stored as
            // 33.
            SetProgressTo((int)calculatedProgress, userState);
        }

        public void SetBackgroundWorker(BackgroundWorker bgwTask)
        {
            m_worker = bgwTask;
            if (m_worker != null)
            {
                // BackgroundWorker.ReportProgress throws unless WorkerReportsProgress is set, so
                // it is enabled here. Passing null detaches the worker and silences all reports.
                m_worker.WorkerReportsProgress = true;
            }
        }

        private void ReportProgress(object userState)
        {
            if (m_bSilentMode)
                return;

            if (m_worker == null)
                return;

            double calculated = ((double)(m_currentProgress) / (m_maximumProgress)) * 100;
            int percentComplete = (int)(calculated);

            // Clamped so the worker never receives 0 or 100. With a maximum of 100, a counter of 0
            // reports 1, 50 reports 50, and 100 or more reports 99.
            if (percentComplete < 1)
            {
                percentComplete = 1;
            }

            else if (percentComplete > 99)
            {
                percentComplete = 99;
            }
            
            if (userState == null)
            {
                m_worker.ReportProgress(percentComplete);
            }

            else
            {
                m_worker.ReportProgress(percentComplete, userState);
            }
        }

        private void Reset()
        {
            m_currentProgress = 0;
        }
    }
}
