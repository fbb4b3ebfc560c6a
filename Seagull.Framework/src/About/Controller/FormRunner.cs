#region Usings

using System.Threading;
using System.Data;

// System
using System;
using System.Windows.Forms;

// Framework
using Seagull.Framework.About.Presentation;

#endregion

namespace Seagull.Framework.About.Controller
{
    /// <summary>
    /// Runs an application main dialog, when it's closed your app is terminated.
    /// </summary>
    public class FormRunner
    {
        private FormIDs _formId;
        private EventWaitHandle _waitForFormCreate;
        private PropertyCollection _onLoadFormProperties = null;
        /// <summary>
        /// True before RunForm starts, and again after its message loop ends.
        /// </summary>
        private bool _isFormDisposed = true;

        #region Constructors

        /// <summary>
        /// Creates an instance of FormRunner for a specified form.
        /// </summary>
        /// <param name="formId">Identifier of the form to run.</param>
        public FormRunner(FormIDs formId)
        {
            this._formId = formId;
        }
        /// <summary>
        /// Creates an instance of FormRunner for a specified form.
        /// </summary>
        /// <param name="formId">Identifier of the form to run.</param>
        /// <param name="waitHandle">When the form is created it will signal that is is created for the caller to reference.</param>
        public FormRunner(FormIDs formId, EventWaitHandle waitHandle)
        {
            this._formId = formId;
            this._waitForFormCreate = waitHandle;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Retrieves the class used to controller the launched form.
        /// </summary>
        public IControllerForm ControllerForm { get; private set; }
        /// <summary>
        /// Properties setted to be transmit to the form upon load.
        /// </summary>
        public PropertyCollection FormLoadProperties { get { return this._onLoadFormProperties; } set { this._onLoadFormProperties = value; } }
        /// <summary>
        /// Indicates whether the launched form is not running.
        /// </summary>
        public bool IsFormDisposed { get { return this._isFormDisposed; } }
        #endregion

        #region Runner

        /// <summary>
        /// Runs the model window associated with the class.
        /// </summary>
        public void RunForm()
        {
            // Blocks the calling thread in Application.Run until the form closes. Exceptions are
            // caught and not rethrown; on failure the wait handle is still set so a waiter is released.
            try
            {
                // create the associated controller and form data binding.
                this.ControllerForm = FormFactory.Create(this._formId);
                if (_onLoadFormProperties != null)
                {
                    // Properties are handed over before the message loop starts, so they are in
                    // place when the form loads.
                    this.ControllerForm.SetProperty(_onLoadFormProperties);
                }

                if (_waitForFormCreate != null)
                {
                    // The handle is set from the form's Load event, so a waiting thread resumes
                    // only once ControllerForm and its form exist.
                    this.ControllerForm.Form.Load += new EventHandler(Form_Load);
                }

                this._isFormDisposed = false;
                Application.Run(this.ControllerForm.Form);
                this._isFormDisposed = true;

            }
            catch (Exception)
            {
                this._isFormDisposed = true;
                if (this._waitForFormCreate != null)
                {
                    this._waitForFormCreate.Set();
                }
            }
        }

        void Form_Load(object sender, EventArgs e)
        {
            if (this._waitForFormCreate != null)
            {
                this._waitForFormCreate.Set();
            }
        }
        #endregion

    }
}
