using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Threading;

namespace Seagull.Framework.About.Controller
{
    /// <summary>
    /// Keeps the properties of a form and runs the form on its own UI thread. A property set while
    /// the form is shown is passed on to it.
    /// </summary>
    public class FormController
    {
        private readonly PropertyCollection _properties = new PropertyCollection();
        private FormRunner _runner;

        public void SetProperty(string name, object value)
        {
            lock (_properties)
            {
                _properties[name] = value;
            }
            IControllerForm form = RunningForm;
            if (form != null)
            {
                var changed = new PropertyCollection();
                changed[name] = value;
                Post(form, () => form.SetProperty(changed));
            }
        }

        /// <summary>
        /// Starts the form on a new STA thread and returns once it is loaded, or once the thread has
        /// ended when the form could not be shown.
        /// </summary>
        public void StartFormInThread(FormIDs formId, CultureInfo culture)
        {
            var created = new ManualResetEvent(false);
            var properties = new PropertyCollection();
            lock (_properties)
            {
                foreach (DictionaryEntry entry in _properties)
                {
                    properties[entry.Key] = entry.Value;
                }
            }
            _runner = new FormRunner(formId, created) { FormLoadProperties = properties };
            var thread = new Thread(_runner.RunForm) { IsBackground = true, Name = formId.ToString() };
            thread.SetApartmentState(ApartmentState.STA);
            if (culture != null)
            {
                thread.CurrentUICulture = culture;
            }
            thread.Start();
            while (!created.WaitOne(50) && thread.IsAlive)
            {
            }
        }

        public void Close()
        {
            IControllerForm form = RunningForm;
            if (form != null)
            {
                Post(form, () => form.Form.Close());
            }
        }

        private IControllerForm RunningForm
        {
            get { return _runner != null && !_runner.IsFormDisposed ? _runner.ControllerForm : null; }
        }

        private static void Post(IControllerForm form, Action action)
        {
            try
            {
                if (form.Form.IsHandleCreated)
                {
                    form.Form.BeginInvoke(action);
                }
            }
            catch (InvalidOperationException)
            {
                // The form closed meanwhile.
            }
        }
    }
}
