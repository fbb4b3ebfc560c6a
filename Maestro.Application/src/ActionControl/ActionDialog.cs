/*
 * Shows a progress bar for a fixed number of actions while another thread does the work, and
 * closes when that thread says so. The worker calls ExternalUpdateProgress and
 * ExternalCloseDialog, which marshal onto the UI thread through Invoke. FormClosing sets a flag
 * that stops any further Invoke calls. Cancel only records a flag that the caller reads through
 * ActionDialogCancelled; the dialog itself stops no work.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Seagull.Framework.Controls;

namespace Maestro.Application.ActionControl
{
    /// <summary>
    /// Displays the progress of a series of actions and lets the user cancel them.
    /// </summary>
    public class ActionDialog : FrameworkForm
    {
        /// <summary>
        /// Carries the completed count from the worker thread into UpdateProgress on the UI thread.
        /// </summary>
        private class UpdateProgressEventArgs : EventArgs
        {
            private int _nActionsCompleted;
            internal UpdateProgressEventArgs( int nActionsCompleted )
            {
                this._nActionsCompleted = nActionsCompleted;
            }

            internal int ActionsCompleted
            {
                get { return this._nActionsCompleted; }
            }
        }

        /// <summary>
        /// Becomes the progress bar's Maximum on Load; UpdateProgress ignores counts above it.
        /// </summary>
        private int _nTotalActions;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label performingActionText;
        private System.Windows.Forms.ProgressBar actionProgressBar;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;

        private delegate void UpdateProgressHandler( object sender, UpdateProgressEventArgs UpdateProgressEventArgs );
        /// <summary>
        /// Volatile because FormClosing writes it on the UI thread while the External methods read
        /// it on the worker thread.
        /// </summary>
        private volatile bool _dialogClosing = false;
        public delegate void CloseDialogHandler( object sender, EventArgs eventArgs );
        /// <summary>
        /// Set by the Cancel button and never cleared, so once the user cancels,
        /// ActionDialogCancelled stays true for this instance.
        /// </summary>
        private bool _dialogCancelled = false;

        public bool ActionDialogCancelled
        {
            get
            {
                return _dialogCancelled;
            }
        }

        public ActionDialog( int totalActions )
        {
            this._nTotalActions = totalActions;

            InitializeComponent();
		}

        /// <summary>
        /// Invoke blocks until UpdateProgress runs on the UI thread. Counts that do not advance the
        /// bar skip that round trip: with the bar at 3, passing 3 does nothing and passing 4
        /// invokes.
        /// </summary>
        public void ExternalUpdateProgress( int nActionsCompleted )
		{
            if ( !this._dialogClosing && this.actionProgressBar.Value < nActionsCompleted )
			{
                UpdateProgressEventArgs e = new UpdateProgressEventArgs( nActionsCompleted );
                UpdateProgressHandler d = new UpdateProgressHandler( UpdateProgress );
                this.Invoke( d, new object[] { System.Threading.Thread.CurrentThread, e } );
            }
        }

        /// <summary>
        /// Skipped once closing has begun, for example after the user pressed Cancel, so Close is
        /// not invoked twice.
        /// </summary>
        public void ExternalCloseDialog()
        {
            if ( !this._dialogClosing )
            {
                CloseDialogHandler d = new CloseDialogHandler( this.CloseActionDialog );
                this.Invoke( d, new object[] { System.Threading.Thread.CurrentThread, new EventArgs() } );
            }
        }

        private void CloseActionDialog( object sender, EventArgs eventArgs )
        {
            // Close the form
            this.Close();
        }

        /// <summary>
        /// ProgressBar.Value throws ArgumentOutOfRangeException above Maximum, so with 5 total
        /// actions a count of 6 leaves the bar where it is.
        /// </summary>
        private void UpdateProgress( object sender, UpdateProgressEventArgs eventArgs )
        {
            // Should never occur when using the actual driver, but if not using
            // the device driver then the total number of actions can be less then
            // the number of actions actually completed.
            if ( eventArgs.ActionsCompleted <= this._nTotalActions )
            {
                this.actionProgressBar.Value = eventArgs.ActionsCompleted;
            }
        }

        /// <summary>
        /// With 0 total actions the bar stays empty, and UpdateProgress discards every positive
        /// count.
        /// </summary>
        private void ActionDialog_Load( object sender, EventArgs e )
        {
            this.actionProgressBar.Minimum = 0;
            this.actionProgressBar.Maximum = this._nTotalActions;
            this.actionProgressBar.Value = 0;
        }

        /// <summary>
        /// The button is also the form's CancelButton, so Esc runs this too. Its DialogResult of
        /// Cancel then closes a modal dialog, which raises FormClosing.
        /// </summary>
        private void cancelButton_Click( object sender, EventArgs e )
        {
            this._dialogCancelled = true;
        }

        // This is required to tell the worker thread not
        // to call back on the user interface thread because
        // the dialog is closing.
        private void ActionDialog_Closing( object sender, FormClosingEventArgs e )
        {
            this._dialogClosing = true;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ActionDialog ) );
            this.cancelButton = new System.Windows.Forms.Button();
            this.performingActionText = new System.Windows.Forms.Label();
            this.actionProgressBar = new System.Windows.Forms.ProgressBar();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.tableLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            resources.ApplyResources( this.cancelButton, "cancelButton" );
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler( this.cancelButton_Click );
            // 
            // performingActionText
            // 
            resources.ApplyResources( this.performingActionText, "performingActionText" );
            this.performingActionText.Name = "performingActionText";
            // 
            // actionProgressBar
            // 
            resources.ApplyResources( this.actionProgressBar, "actionProgressBar" );
            this.actionProgressBar.Name = "actionProgressBar";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources( this.tableLayoutPanel2, "tableLayoutPanel2" );
            this.tableLayoutPanel2.Controls.Add( this.actionProgressBar, 0, 1 );
            this.tableLayoutPanel2.Controls.Add( this.performingActionText, 0, 0 );
            this.tableLayoutPanel2.Controls.Add( this.flowLayoutPanel1, 0, 2 );
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources( this.flowLayoutPanel1, "flowLayoutPanel1" );
            this.flowLayoutPanel1.Controls.Add( this.cancelButton );
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // ActionDialog
            // 
            resources.ApplyResources( this, "$this" );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add( this.tableLayoutPanel2 );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ActionDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler( this.ActionDialog_Load );
            this.FormClosing += new FormClosingEventHandler( this.ActionDialog_Closing );
            this.tableLayoutPanel2.ResumeLayout( false );
            this.tableLayoutPanel2.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout( false );
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout( false );
            this.PerformLayout();

        }
        #endregion
    }
}
