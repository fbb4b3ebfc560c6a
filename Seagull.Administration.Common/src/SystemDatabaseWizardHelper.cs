/*
 * Launches the database wizard as a separate process and brackets it with BeginWizard and
 * EndWizard events. ShowWizard builds the arguments (UI culture, main window handle, maintenance
 * flag), raises BeginWizard, then starts the process and returns without waiting. EndWizard comes
 * later from the process Exited event. It is raised at once instead if no process is returned, or
 * if a SeagullMessageException occurs after BeginWizard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using Seagull.BtSystem.Support;
using Seagull.BtSystem.UI;
namespace Seagull.Administration.Common
{
    public class SystemDatabaseWizardHelper
    {
        const string _languageParam = "/Language={0}";
        const string _parentHwndParam = "/ParentHWND={0}";
        const string _enableMaintenanceParam = "/EnableMaintenance=True";
        private System.Diagnostics.Process _wizardProcess;

        public event EventHandler BeginWizard;
        public event EventHandler EndWizard;

        public void ShowWizard()
        {
            // Set only just before BeginWizard is raised, so the catch raises EndWizard only to
            // pair with an earlier BeginWizard.
            var began = false;
            try
            {
                var argList = PrepareWizardParams().ToList();

                began = true;
                OnBeginWizard();

                // A null process means nothing was started; then EndWizard is raised at once to
                // pair with BeginWizard.
                _wizardProcess = SeagullAppManager.LaunchDatabaseWizardProcess(argList.ToArray());
                if (_wizardProcess != null)
                {
                    // Exited fires only when EnableRaisingEvents is true; without it EndWizard
                    // would never be raised.
                    _wizardProcess.EnableRaisingEvents = true;
                    _wizardProcess.Exited += OnWizardProcessExited;
                }
                else
                {
                    began = false;
                    OnEndWizard();
                }
            }
            catch (SeagullMessageException)
            {
                if (began)
                    OnEndWizard();
            }
        }

        IEnumerable<string> PrepareWizardParams()
        {
            var argList = new List<string>();

            // pass UI culture

            var currentCulture = Thread.CurrentThread.CurrentUICulture.Name;
            // The culture argument is skipped when the name is blank, as with the invariant
            // culture.
            if (!string.IsNullOrWhiteSpace(currentCulture))
                argList.Add(string.Format(_languageParam, currentCulture));

            // pass handle of current application window

            var window = new WindowInteropHelper(Application.Current.MainWindow);
            // The handle is written as a decimal integer, for example /ParentHWND=1234.
            argList.Add(string.Format(_parentHwndParam, window.Handle.ToInt32()));

            // pass maintenance flag

            argList.Add(_enableMaintenanceParam);

            return argList;
        }

        void OnWizardProcessExited(object sender, EventArgs e)
        {
            // No SynchronizingObject is set, so Exited runs on a thread-pool thread and EndWizard
            // handlers may run off the UI thread.
            _wizardProcess.Exited -= OnWizardProcessExited;
            _wizardProcess.Close();

            OnEndWizard();
        }

        void OnBeginWizard()
        {
            var handler = BeginWizard;
            if (handler != null)
                handler(this, new EventArgs());
        }

        void OnEndWizard()
        {
            var handler = EndWizard;
            if (handler != null)
                handler(this, new EventArgs());
        }
    }
}
