namespace Seagull.Forms.Controls
{
    partial class VideoCapture
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeImages();
                if (_axVideoCapture != null)
                {
                    _axVideoCapture.Dispose();
                    _axVideoCapture = null;
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VideoCapture));
            this.mainTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.captureToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.adjustToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.adjustToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.mainTableLayoutPanel.SuspendLayout();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainTableLayoutPanel
            // 
            resources.ApplyResources(this.mainTableLayoutPanel, "mainTableLayoutPanel");
            this.mainTableLayoutPanel.Controls.Add(this.toolStrip, 0, 1);
            this.mainTableLayoutPanel.Name = "mainTableLayoutPanel";
            // 
            // toolStrip
            // 
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.captureToolStripButton,
            this.adjustToolStripSeparator,
            this.adjustToolStripButton});
            this.toolStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            resources.ApplyResources(this.toolStrip, "toolStrip");
            this.toolStrip.Name = "toolStrip";
            // 
            // captureToolStripButton
            // 
            this.captureToolStripButton.Image = global::Seagull.Forms.Controls.Properties.Resources.CaptureImage;
            resources.ApplyResources(this.captureToolStripButton, "captureToolStripButton");
            this.captureToolStripButton.Name = "captureToolStripButton";
            this.captureToolStripButton.Padding = new System.Windows.Forms.Padding(2, 2, 2, 3);
            this.captureToolStripButton.Click += new System.EventHandler(this.captureToolStripButton_Click);
            // 
            // adjustToolStripSeparator
            // 
            this.adjustToolStripSeparator.Margin = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.adjustToolStripSeparator.Name = "adjustToolStripSeparator";
            resources.ApplyResources(this.adjustToolStripSeparator, "adjustToolStripSeparator");
            // 
            // adjustToolStripButton
            // 
            this.adjustToolStripButton.Image = global::Seagull.Forms.Controls.Properties.Resources.AdjustImage;
            resources.ApplyResources(this.adjustToolStripButton, "adjustToolStripButton");
            this.adjustToolStripButton.Name = "adjustToolStripButton";
            this.adjustToolStripButton.Padding = new System.Windows.Forms.Padding(2, 2, 2, 3);
            this.adjustToolStripButton.Click += new System.EventHandler(this.adjustToolStripButton_Click);
            // 
            // VideoCapture
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.mainTableLayoutPanel);
            this.Name = "VideoCapture";
            resources.ApplyResources(this, "$this");
            this.mainTableLayoutPanel.ResumeLayout(false);
            this.mainTableLayoutPanel.PerformLayout();
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

        private System.Windows.Forms.TableLayoutPanel mainTableLayoutPanel;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton captureToolStripButton;
        private System.Windows.Forms.ToolStripButton adjustToolStripButton;
        private System.Windows.Forms.ToolStripSeparator adjustToolStripSeparator;

    }
}
