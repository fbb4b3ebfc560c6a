using Seagull.Framework.Controls;

namespace Maestro.Application
	{
	public partial class LicenseTestingForm : FrameworkForm
		{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.CheckBox showAtStartCheckBox;
		private System.Windows.Forms.RadioButton basicRadioButton;
		private System.Windows.Forms.RadioButton professionalRadioButton;
		private System.Windows.Forms.RadioButton automationEditionRadioButton;
		private System.Windows.Forms.RadioButton enterpriseAutomationEditionRadioButton;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton defaultRadioButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
			{
			if( disposing && (components != null) )
				{
				components.Dispose();
				}
			base.Dispose( disposing );
			}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
			{
			this.showAtStartCheckBox = new System.Windows.Forms.CheckBox();
			this.basicRadioButton = new System.Windows.Forms.RadioButton();
			this.professionalRadioButton = new System.Windows.Forms.RadioButton();
			this.automationEditionRadioButton = new System.Windows.Forms.RadioButton();
			this.enterpriseAutomationEditionRadioButton = new System.Windows.Forms.RadioButton();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.defaultRadioButton = new System.Windows.Forms.RadioButton();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// showAtStartCheckBox
			// 
			this.showAtStartCheckBox.AutoSize = true;
			this.showAtStartCheckBox.Location = new System.Drawing.Point(12, 12);
			this.showAtStartCheckBox.Name = "showAtStartCheckBox";
			this.showAtStartCheckBox.Size = new System.Drawing.Size(153, 17);
			this.showAtStartCheckBox.TabIndex = 0;
			this.showAtStartCheckBox.Text = "Show this dialog at start-up";
			this.showAtStartCheckBox.UseVisualStyleBackColor = true;
			// 
			// basicRadioButton
			// 
			this.basicRadioButton.AutoSize = true;
			this.basicRadioButton.Location = new System.Drawing.Point(6, 42);
			this.basicRadioButton.Name = "basicRadioButton";
			this.basicRadioButton.Size = new System.Drawing.Size(86, 17);
			this.basicRadioButton.TabIndex = 1;
			this.basicRadioButton.Text = "Basic Edition";
			this.basicRadioButton.UseVisualStyleBackColor = true;
			// 
			// professionalRadioButton
			// 
			this.professionalRadioButton.AutoSize = true;
			this.professionalRadioButton.Location = new System.Drawing.Point(6, 66);
			this.professionalRadioButton.Name = "professionalRadioButton";
			this.professionalRadioButton.Size = new System.Drawing.Size(117, 17);
			this.professionalRadioButton.TabIndex = 2;
			this.professionalRadioButton.Text = "Professional Edition";
			this.professionalRadioButton.UseVisualStyleBackColor = true;
			// 
			// automationEditionRadioButton
			// 
			this.automationEditionRadioButton.AutoSize = true;
			this.automationEditionRadioButton.Location = new System.Drawing.Point(6, 90);
			this.automationEditionRadioButton.Name = "enterpriseRadioButton";
			this.automationEditionRadioButton.Size = new System.Drawing.Size(107, 17);
			this.automationEditionRadioButton.TabIndex = 3;
			this.automationEditionRadioButton.Text = "Enterprise Edition";
			this.automationEditionRadioButton.UseVisualStyleBackColor = true;
			// 
			// enterpriseAutomationEditionRadioButton
			// 
			this.enterpriseAutomationEditionRadioButton.AutoSize = true;
			this.enterpriseAutomationEditionRadioButton.Location = new System.Drawing.Point(6, 114);
			this.enterpriseAutomationEditionRadioButton.Name = "PrintServerRadioButton";
			this.enterpriseAutomationEditionRadioButton.Size = new System.Drawing.Size(165, 17);
			this.enterpriseAutomationEditionRadioButton.TabIndex = 4;
			this.enterpriseAutomationEditionRadioButton.Text = "Enterprise Print Server Edition";
			this.enterpriseAutomationEditionRadioButton.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.defaultRadioButton);
			this.groupBox1.Controls.Add(this.basicRadioButton);
			this.groupBox1.Controls.Add(this.enterpriseAutomationEditionRadioButton);
			this.groupBox1.Controls.Add(this.professionalRadioButton);
			this.groupBox1.Controls.Add(this.automationEditionRadioButton);
			this.groupBox1.Location = new System.Drawing.Point(12, 35);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(268, 142);
			this.groupBox1.TabIndex = 5;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Choose license for Printer Maestro";
			// 
			// defaultRadioButton
			// 
			this.defaultRadioButton.AutoSize = true;
			this.defaultRadioButton.Checked = true;
			this.defaultRadioButton.Location = new System.Drawing.Point(6, 19);
			this.defaultRadioButton.Name = "defaultRadioButton";
			this.defaultRadioButton.Size = new System.Drawing.Size(193, 17);
			this.defaultRadioButton.TabIndex = 5;
			this.defaultRadioButton.TabStop = true;
			this.defaultRadioButton.Text = "Get License Edition from BarTender";
			this.defaultRadioButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(124, 192);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 6;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(205, 192);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 7;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// LicenseTestingForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(292, 227);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.showAtStartCheckBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LicenseTestingForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "License Testing";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

			}

		#endregion
		}
	}
