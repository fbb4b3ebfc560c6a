namespace Maestro.Application.Inventory {
    partial class ReceiveItemByPartNumberForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReceiveItemByPartNumberForm));
            this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
            this.layoutButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonHelp = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.buttonReceive = new System.Windows.Forms.Button();
            this.tableLayoutPanelItemInfo = new System.Windows.Forms.TableLayoutPanel();
            this.labelPartNumber = new System.Windows.Forms.Label();
            this.labelLocation = new System.Windows.Forms.Label();
            this.textBoxPartNumber = new System.Windows.Forms.TextBox();
            this.comboBoxLocation = new System.Windows.Forms.ComboBox();
            this.buttonLookUp = new System.Windows.Forms.Button();
            this.labelItem = new System.Windows.Forms.Label();
            this.textBoxItem = new System.Windows.Forms.TextBox();
            this.tableLayoutPanelQuantityInfo = new System.Windows.Forms.TableLayoutPanel();
            this.textBoxProjectedNewQuantity = new System.Windows.Forms.TextBox();
            this.labelQuantityInStock = new System.Windows.Forms.Label();
            this.labelProjectedNewQuantity = new System.Windows.Forms.Label();
            this.numericUpDownQuantityReceived = new System.Windows.Forms.NumericUpDown();
            this.textBoxQuantityInStock = new System.Windows.Forms.TextBox();
            this.labelQuantityReceived = new System.Windows.Forms.Label();
            this.tableLayoutPanelMain.SuspendLayout();
            this.layoutButtons.SuspendLayout();
            this.tableLayoutPanelItemInfo.SuspendLayout();
            this.tableLayoutPanelQuantityInfo.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownQuantityReceived)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanelMain
            // 
            resources.ApplyResources(this.tableLayoutPanelMain, "tableLayoutPanelMain");
            this.tableLayoutPanelMain.Controls.Add(this.layoutButtons, 0, 2);
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelItemInfo, 0, 0);
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelQuantityInfo, 0, 1);
            this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            // 
            // layoutButtons
            // 
            resources.ApplyResources(this.layoutButtons, "layoutButtons");
            this.layoutButtons.Controls.Add(this.buttonHelp);
            this.layoutButtons.Controls.Add(this.buttonClose);
            this.layoutButtons.Controls.Add(this.buttonReceive);
            this.layoutButtons.Name = "layoutButtons";
            // 
            // buttonHelp
            // 
            resources.ApplyResources(this.buttonHelp, "buttonHelp");
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonClose, "buttonClose");
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // buttonReceive
            // 
            resources.ApplyResources(this.buttonReceive, "buttonReceive");
            this.buttonReceive.Name = "buttonReceive";
            this.buttonReceive.UseVisualStyleBackColor = true;
            this.buttonReceive.Click += new System.EventHandler(this.buttonReceive_Click);
            // 
            // tableLayoutPanelItemInfo
            // 
            resources.ApplyResources(this.tableLayoutPanelItemInfo, "tableLayoutPanelItemInfo");
            this.tableLayoutPanelItemInfo.Controls.Add(this.labelPartNumber, 0, 0);
            this.tableLayoutPanelItemInfo.Controls.Add(this.labelLocation, 0, 2);
            this.tableLayoutPanelItemInfo.Controls.Add(this.textBoxPartNumber, 1, 0);
            this.tableLayoutPanelItemInfo.Controls.Add(this.comboBoxLocation, 1, 2);
            this.tableLayoutPanelItemInfo.Controls.Add(this.buttonLookUp, 2, 0);
            this.tableLayoutPanelItemInfo.Controls.Add(this.labelItem, 0, 1);
            this.tableLayoutPanelItemInfo.Controls.Add(this.textBoxItem, 1, 1);
            this.tableLayoutPanelItemInfo.Name = "tableLayoutPanelItemInfo";
            // 
            // labelPartNumber
            // 
            resources.ApplyResources(this.labelPartNumber, "labelPartNumber");
            this.labelPartNumber.Name = "labelPartNumber";
            // 
            // labelLocation
            // 
            resources.ApplyResources(this.labelLocation, "labelLocation");
            this.labelLocation.Name = "labelLocation";
            // 
            // textBoxPartNumber
            // 
            resources.ApplyResources(this.textBoxPartNumber, "textBoxPartNumber");
            this.textBoxPartNumber.Name = "textBoxPartNumber";
            // 
            // comboBoxLocation
            // 
            this.tableLayoutPanelItemInfo.SetColumnSpan(this.comboBoxLocation, 2);
            resources.ApplyResources(this.comboBoxLocation, "comboBoxLocation");
            this.comboBoxLocation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxLocation.FormattingEnabled = true;
            this.comboBoxLocation.Name = "comboBoxLocation";
            this.comboBoxLocation.SelectedIndexChanged += new System.EventHandler(this.comboBoxLocation_SelectedIndexChanged);
            // 
            // buttonLookUp
            // 
            resources.ApplyResources(this.buttonLookUp, "buttonLookUp");
            this.buttonLookUp.Name = "buttonLookUp";
            this.buttonLookUp.UseVisualStyleBackColor = true;
            this.buttonLookUp.Click += new System.EventHandler(this.buttonLookUp_Click);
            // 
            // labelItem
            // 
            resources.ApplyResources(this.labelItem, "labelItem");
            this.labelItem.Name = "labelItem";
            // 
            // textBoxItem
            // 
            this.tableLayoutPanelItemInfo.SetColumnSpan(this.textBoxItem, 2);
            resources.ApplyResources(this.textBoxItem, "textBoxItem");
            this.textBoxItem.Name = "textBoxItem";
            this.textBoxItem.ReadOnly = true;
            this.textBoxItem.TabStop = false;
            // 
            // tableLayoutPanelQuantityInfo
            // 
            resources.ApplyResources(this.tableLayoutPanelQuantityInfo, "tableLayoutPanelQuantityInfo");
            this.tableLayoutPanelQuantityInfo.Controls.Add(this.textBoxProjectedNewQuantity, 1, 2);
            this.tableLayoutPanelQuantityInfo.Controls.Add(this.labelQuantityInStock, 0, 0);
            this.tableLayoutPanelQuantityInfo.Controls.Add(this.labelProjectedNewQuantity, 0, 2);
            this.tableLayoutPanelQuantityInfo.Controls.Add(this.numericUpDownQuantityReceived, 1, 1);
            this.tableLayoutPanelQuantityInfo.Controls.Add(this.textBoxQuantityInStock, 1, 0);
            this.tableLayoutPanelQuantityInfo.Controls.Add(this.labelQuantityReceived, 0, 1);
            this.tableLayoutPanelQuantityInfo.Name = "tableLayoutPanelQuantityInfo";
            // 
            // textBoxProjectedNewQuantity
            // 
            resources.ApplyResources(this.textBoxProjectedNewQuantity, "textBoxProjectedNewQuantity");
            this.textBoxProjectedNewQuantity.Name = "textBoxProjectedNewQuantity";
            this.textBoxProjectedNewQuantity.ReadOnly = true;
            this.textBoxProjectedNewQuantity.TabStop = false;
            // 
            // labelQuantityInStock
            // 
            resources.ApplyResources(this.labelQuantityInStock, "labelQuantityInStock");
            this.labelQuantityInStock.Name = "labelQuantityInStock";
            // 
            // labelProjectedNewQuantity
            // 
            resources.ApplyResources(this.labelProjectedNewQuantity, "labelProjectedNewQuantity");
            this.labelProjectedNewQuantity.Name = "labelProjectedNewQuantity";
            // 
            // numericUpDownQuantityReceived
            // 
            resources.ApplyResources(this.numericUpDownQuantityReceived, "numericUpDownQuantityReceived");
            this.numericUpDownQuantityReceived.Maximum = new decimal(new int[] {
            65536,
            0,
            0,
            0});
            this.numericUpDownQuantityReceived.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownQuantityReceived.Name = "numericUpDownQuantityReceived";
            this.numericUpDownQuantityReceived.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownQuantityReceived.ValueChanged += new System.EventHandler(this.numericUpDownQuantity_ValueChanged);
            this.numericUpDownQuantityReceived.KeyUp += new System.Windows.Forms.KeyEventHandler(this.numericUpDownQuantity_KeyUp);
            this.numericUpDownQuantityReceived.Enter += new System.EventHandler(this.numericUpDownQuantityReceived_Enter);
            // 
            // textBoxQuantityInStock
            // 
            resources.ApplyResources(this.textBoxQuantityInStock, "textBoxQuantityInStock");
            this.textBoxQuantityInStock.Name = "textBoxQuantityInStock";
            this.textBoxQuantityInStock.ReadOnly = true;
            this.textBoxQuantityInStock.TabStop = false;
            // 
            // labelQuantityReceived
            // 
            resources.ApplyResources(this.labelQuantityReceived, "labelQuantityReceived");
            this.labelQuantityReceived.Name = "labelQuantityReceived";
            // 
            // ReceiveItemByPartNumberForm
            // 
            this.AcceptButton = this.buttonLookUp;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.Controls.Add(this.tableLayoutPanelMain);
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ReceiveItemByPartNumberForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.ReceiveItemByPartNumberForm_Load);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.ReceiveItemByPartNumberForm_HelpRequested);
            this.tableLayoutPanelMain.ResumeLayout(false);
            this.tableLayoutPanelMain.PerformLayout();
            this.layoutButtons.ResumeLayout(false);
            this.tableLayoutPanelItemInfo.ResumeLayout(false);
            this.tableLayoutPanelItemInfo.PerformLayout();
            this.tableLayoutPanelQuantityInfo.ResumeLayout(false);
            this.tableLayoutPanelQuantityInfo.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownQuantityReceived)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
        private System.Windows.Forms.FlowLayoutPanel layoutButtons;
        private System.Windows.Forms.Button buttonHelp;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Button buttonReceive;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelItemInfo;
        private System.Windows.Forms.Label labelPartNumber;
        private System.Windows.Forms.Label labelLocation;
        private System.Windows.Forms.TextBox textBoxPartNumber;
        private System.Windows.Forms.ComboBox comboBoxLocation;
        private System.Windows.Forms.Button buttonLookUp;
        private System.Windows.Forms.Label labelItem;
        private System.Windows.Forms.TextBox textBoxItem;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelQuantityInfo;
        private System.Windows.Forms.TextBox textBoxProjectedNewQuantity;
        private System.Windows.Forms.Label labelQuantityInStock;
        private System.Windows.Forms.Label labelProjectedNewQuantity;
        private System.Windows.Forms.NumericUpDown numericUpDownQuantityReceived;
        private System.Windows.Forms.TextBox textBoxQuantityInStock;
        private System.Windows.Forms.Label labelQuantityReceived;
    }
}
