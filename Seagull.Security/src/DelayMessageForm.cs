/*
 * A countdown dialog that shows a formatted message and fills a progress bar one step per second,
 * then closes itself. The constructor sets the text and the bar range. Load starts a
 * BackgroundWorker with the timeout. DoWork sleeps and reports each second, ProgressChanged moves
 * the bar, and RunWorkerCompleted closes the form. The worker thread and the UI thread share the
 * timeRunning flag, which FormClosed polls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Seagull.Security
{
    /// <summary>
    /// Shows a countdown dialog for the given number of seconds and then closes itself.
    /// </summary>
    public class DelayMessageForm : Seagull.Framework.Controls.FrameworkForm
    {
        private IContainer components;

        private Label Message;

        private ProgressBar progressBar1;

        private PictureBox pictureBox1;

        /// <summary>
        /// Set true when DoWork starts and false in its finally block; the FormClosed handler waits
        /// on it.
        /// </summary>
        private bool timeRunning;

        /// <summary>
        /// Kept so Load can hand it to the worker as its argument.
        /// </summary>
        private int _timeOut;

        private BackgroundWorker delayWorker = new BackgroundWorker();

        public DelayMessageForm(int timeout)
        {
            InitializeComponent();
            Message.Text = string.Format(Seagull.Security.Properties.Resources.DelayMessage, timeout);
            Text = Seagull.Security.Properties.Resources.DelayTitle;
            pictureBox1.Image = new Bitmap(Seagull.Security.Properties.Resources.Warning_hires);
            delayWorker.DoWork += delayWorker_DoWork;
            delayWorker.RunWorkerCompleted += delayWorker_RunWorkerCompleted;
            delayWorker.ProgressChanged += delayWorker_ProgressChanged;
            // ReportProgress throws InvalidOperationException unless this is true.
            delayWorker.WorkerReportsProgress = true;
            Load += DelayMessageForm_Load;
            // The worker reports one step past the timeout (1..timeout+1), so the maximum is
            // timeout + 1 to keep Value in range; for example, 5 seconds gives reports 1 to 6
            // against a maximum of 6.
            progressBar1.Maximum = timeout + 1;
            _timeOut = timeout;
        }

        private void DelayMessageForm_Load(object sender, EventArgs e)
        {
            // Starting from Load means the worker captures the form's UI synchronization context,
            // so ProgressChanged and RunWorkerCompleted run on the UI thread and may touch
            // controls.
            delayWorker.RunWorkerAsync(_timeOut);
            UseWaitCursor = true;
        }

        private void delayWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            int seconds = 0;
            timeRunning = true;
            int timeout = (int)e.Argument;
            var worker = sender as BackgroundWorker;
            // The test is <=, so the loop runs timeout + 1 times, about one second longer than the
            // timeout.
            try
            {
                while (seconds <= timeout)
                {
                    Thread.Sleep(1000);
                    // Pre-increment makes the first report 1; a timeout of 2 reports 1, 2, 3.
                    worker.ReportProgress(++seconds);
                }
            }
            finally
            {
                // Clearing the flag here, even when Sleep or ReportProgress throws, lets the
                // FormClosed loop end.
                timeRunning = false;
            }
        }

        private void delayWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                timeRunning = false;
            }
            else if (!e.Cancelled)
            {
                timeRunning = false;
            }

            // DoWork has already finished here, so FormClosed normally finds timeRunning false and
            // returns at once.
            Close();
        }

        private void delayWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressPercentage carries the elapsed second count rather than a percentage.
            progressBar1.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Blocks the UI thread until the worker has finished, so the form is hidden first to avoid
        /// showing a frozen window.
        /// </summary>
        private void DelayMessageForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Hide();
            while (timeRunning)
            {
                // Whole-second sleeps mean a close during the countdown can wait up to a second
                // after the worker ends.
                Thread.Sleep(1000);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Maximum of 60 set here is replaced by timeout + 1 in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DelayMessageForm));
            Message = new Label();
            progressBar1 = new ProgressBar();
            pictureBox1 = new PictureBox();
            ((ISupportInitialize)pictureBox1).BeginInit();
            SuspendLayout();
            // 
            // Message
            // 
            resources.ApplyResources(Message, "Message");
            Message.Name = "Message";
            // 
            // progressBar1
            // 
            resources.ApplyResources(progressBar1, "progressBar1");
            progressBar1.Maximum = 60;
            progressBar1.Name = "progressBar1";
            progressBar1.Step = 1;
            // 
            // pictureBox1
            // 
            resources.ApplyResources(pictureBox1, "pictureBox1");
            pictureBox1.Name = "pictureBox1";
            pictureBox1.TabStop = false;
            // 
            // DelayMessageForm
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            ControlBox = false;
            Controls.Add(pictureBox1);
            Controls.Add(progressBar1);
            Controls.Add(Message);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "DelayMessageForm";
            ShowInTaskbar = false;
            FormClosed += DelayMessageForm_FormClosed;
            ((ISupportInitialize)pictureBox1).EndInit();
            ResumeLayout(false);
        }
    }
}
