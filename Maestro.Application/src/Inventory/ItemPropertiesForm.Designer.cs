namespace Maestro.Application.Inventory
{
    partial class ItemPropertiesForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ItemPropertiesForm));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelDescription = new System.Windows.Forms.Label();
            this.editDescription = new System.Windows.Forms.TextBox();
            this.tabItem = new System.Windows.Forms.TabControl();
            this.tabPageItem = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.gridAttributes = new System.Windows.Forms.DataGridView();
            this.gridColumnAttribute = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.gridColumnValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.AttributeMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.attributeMenu_Insert = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.attributeMenu_MoveUp = new System.Windows.Forms.ToolStripMenuItem();
            this.attributeMenu_MoveDown = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.attributeMenu_Delete = new System.Windows.Forms.ToolStripMenuItem();
            this.labelAttributes = new System.Windows.Forms.Label();
            this.labelType = new System.Windows.Forms.Label();
            this.selectType = new System.Windows.Forms.ComboBox();
            this.labelPartNumber = new System.Windows.Forms.Label();
            this.editPartNumber = new System.Windows.Forms.TextBox();
            this.labelNotes = new System.Windows.Forms.Label();
            this.editNotes = new System.Windows.Forms.TextBox();
            this.tabPageInventory = new System.Windows.Forms.TabPage();
            this.layoutInventoryPage = new System.Windows.Forms.TableLayoutPanel();
            this.groupInventoryAlert = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.checkBoxInventoryAlert = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.numericUpDownInventoryRemind = new System.Windows.Forms.NumericUpDown();
            this.labelInventoryReminderUnits = new System.Windows.Forms.Label();
            this.checkBoxInventoryRemind = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanel7 = new System.Windows.Forms.FlowLayoutPanel();
            this.numericUpDownInventoryAlert = new System.Windows.Forms.NumericUpDown();
            this.labelInventoryAlertUnits = new System.Windows.Forms.Label();
            this.groupInventory = new System.Windows.Forms.GroupBox();
            this.inventoryGroupLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.comboBoxDefaultLocation = new System.Windows.Forms.ComboBox();
            this.labelDefaultLocation = new System.Windows.Forms.Label();
            this.labelInventory = new System.Windows.Forms.Label();
            this.numericUpDownInventory = new System.Windows.Forms.NumericUpDown();
            this.inventoryButtonFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonReceiveItem = new System.Windows.Forms.Button();
            this.buttonUseItem = new System.Windows.Forms.Button();
            this.gridInventory = new System.Windows.Forms.DataGridView();
            this.gridColumnLocation = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.gridColumnQuantity = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.InventoryMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.inventoryMenu_ReceiveItem = new System.Windows.Forms.ToolStripMenuItem();
            this.inventoryMenu_UseItem = new System.Windows.Forms.ToolStripMenuItem();
            this.inventoryMenu_MoveItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tabPageUsage = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.groupBoxItemUsage = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.labelUsageTracking = new System.Windows.Forms.Label();
            this.flowLayoutPanel4 = new System.Windows.Forms.FlowLayoutPanel();
            this.numericEstimatedMaximum = new System.Windows.Forms.NumericUpDown();
            this.labelEstimatedUnits = new System.Windows.Forms.Label();
            this.comboBoxUsageTracking = new System.Windows.Forms.ComboBox();
            this.labelDisplayAs = new System.Windows.Forms.Label();
            this.comboBoxDisplayAs = new System.Windows.Forms.ComboBox();
            this.labelEstimatedMaximum = new System.Windows.Forms.Label();
            this.groupLowLevel = new System.Windows.Forms.GroupBox();
            this.layoutLowLevel = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
            this.numericLevelYellow = new System.Windows.Forms.NumericUpDown();
            this.labelUnitsLevelYellow = new System.Windows.Forms.Label();
            this.checkBoxAlertYellow = new System.Windows.Forms.CheckBox();
            this.labelLowLevel = new System.Windows.Forms.Label();
            this.groupCriticalLevel = new System.Windows.Forms.GroupBox();
            this.layoutCriticalLevel = new System.Windows.Forms.TableLayoutPanel();
            this.labelCriticalLevel = new System.Windows.Forms.Label();
            this.checkBoxAlertRed = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanel5 = new System.Windows.Forms.FlowLayoutPanel();
            this.numericLevelRed = new System.Windows.Forms.NumericUpDown();
            this.labelUnitsLevelRed = new System.Windows.Forms.Label();
            this.checkBoxUsageRemind = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.numericUpDownUsageRemind = new System.Windows.Forms.NumericUpDown();
            this.labelReminderUnits = new System.Windows.Forms.Label();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.buttonHelp = new System.Windows.Forms.Button();
            this.flowLayoutPanel6 = new System.Windows.Forms.FlowLayoutPanel();
            this.layoutDialog = new System.Windows.Forms.TableLayoutPanel();
            this.tabItem.SuspendLayout();
            this.tabPageItem.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridAttributes)).BeginInit();
            this.AttributeMenu.SuspendLayout();
            this.tabPageInventory.SuspendLayout();
            this.layoutInventoryPage.SuspendLayout();
            this.groupInventoryAlert.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownInventoryRemind)).BeginInit();
            this.flowLayoutPanel7.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownInventoryAlert)).BeginInit();
            this.groupInventory.SuspendLayout();
            this.inventoryGroupLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownInventory)).BeginInit();
            this.inventoryButtonFlowLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridInventory)).BeginInit();
            this.InventoryMenu.SuspendLayout();
            this.tabPageUsage.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.groupBoxItemUsage.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.flowLayoutPanel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericEstimatedMaximum)).BeginInit();
            this.groupLowLevel.SuspendLayout();
            this.layoutLowLevel.SuspendLayout();
            this.flowLayoutPanel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericLevelYellow)).BeginInit();
            this.groupCriticalLevel.SuspendLayout();
            this.layoutCriticalLevel.SuspendLayout();
            this.flowLayoutPanel5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericLevelRed)).BeginInit();
            this.flowLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownUsageRemind)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.flowLayoutPanel6.SuspendLayout();
            this.layoutDialog.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // labelDescription
            // 
            resources.ApplyResources(this.labelDescription, "labelDescription");
            this.labelDescription.Name = "labelDescription";
            // 
            // editDescription
            // 
            resources.ApplyResources(this.editDescription, "editDescription");
            this.editDescription.Name = "editDescription";
            this.editDescription.Validated += new System.EventHandler(this.editDescription_Validated);
            this.editDescription.Validating += new System.ComponentModel.CancelEventHandler(this.editDescription_Validating);
            // 
            // tabItem
            // 
            this.tabItem.Controls.Add(this.tabPageItem);
            this.tabItem.Controls.Add(this.tabPageInventory);
            this.tabItem.Controls.Add(this.tabPageUsage);
            resources.ApplyResources(this.tabItem, "tabItem");
            this.tabItem.Name = "tabItem";
            this.tabItem.SelectedIndex = 0;
            // 
            // tabPageItem
            // 
            this.tabPageItem.Controls.Add(this.tableLayoutPanel1);
            resources.ApplyResources(this.tabPageItem, "tabPageItem");
            this.tabPageItem.Name = "tabPageItem";
            this.tabPageItem.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.gridAttributes, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.labelAttributes, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.labelDescription, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.editDescription, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelType, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.selectType, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelPartNumber, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.editPartNumber, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.labelNotes, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.editNotes, 1, 4);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // gridAttributes
            // 
            this.gridAttributes.BackgroundColor = System.Drawing.SystemColors.Control;
            this.gridAttributes.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gridAttributes.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.gridAttributes.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridAttributes.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.gridColumnAttribute,
            this.gridColumnValue});
            this.tableLayoutPanel1.SetColumnSpan(this.gridAttributes, 2);
            this.gridAttributes.ContextMenuStrip = this.AttributeMenu;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.gridAttributes.DefaultCellStyle = dataGridViewCellStyle2;
            resources.ApplyResources(this.gridAttributes, "gridAttributes");
            this.gridAttributes.Name = "gridAttributes";
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gridAttributes.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            // 
            // gridColumnAttribute
            // 
            this.gridColumnAttribute.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.gridColumnAttribute.FillWeight = 50F;
            resources.ApplyResources(this.gridColumnAttribute, "gridColumnAttribute");
            this.gridColumnAttribute.MaxInputLength = 128;
            this.gridColumnAttribute.Name = "gridColumnAttribute";
            // 
            // gridColumnValue
            // 
            this.gridColumnValue.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.gridColumnValue, "gridColumnValue");
            this.gridColumnValue.MaxInputLength = 128;
            this.gridColumnValue.Name = "gridColumnValue";
            // 
            // AttributeMenu
            // 
            this.AttributeMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.attributeMenu_Insert,
            this.toolStripSeparator1,
            this.attributeMenu_MoveUp,
            this.attributeMenu_MoveDown,
            this.toolStripSeparator2,
            this.attributeMenu_Delete});
            this.AttributeMenu.Name = "contextMenuStrip1";
            resources.ApplyResources(this.AttributeMenu, "AttributeMenu");
            this.AttributeMenu.Opening += new System.ComponentModel.CancelEventHandler(this.AttributeMenu_Opening);
            // 
            // attributeMenu_Insert
            // 
            this.attributeMenu_Insert.Name = "attributeMenu_Insert";
            resources.ApplyResources(this.attributeMenu_Insert, "attributeMenu_Insert");
            this.attributeMenu_Insert.Click += new System.EventHandler(this.AttributeMenu_Insert_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // attributeMenu_MoveUp
            // 
            this.attributeMenu_MoveUp.Name = "attributeMenu_MoveUp";
            resources.ApplyResources(this.attributeMenu_MoveUp, "attributeMenu_MoveUp");
            this.attributeMenu_MoveUp.Click += new System.EventHandler(this.AttributeMenu_MoveUp_Click);
            // 
            // attributeMenu_MoveDown
            // 
            this.attributeMenu_MoveDown.Name = "attributeMenu_MoveDown";
            resources.ApplyResources(this.attributeMenu_MoveDown, "attributeMenu_MoveDown");
            this.attributeMenu_MoveDown.Click += new System.EventHandler(this.AttributeMenu_MoveDown_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // attributeMenu_Delete
            // 
            this.attributeMenu_Delete.Name = "attributeMenu_Delete";
            resources.ApplyResources(this.attributeMenu_Delete, "attributeMenu_Delete");
            this.attributeMenu_Delete.Click += new System.EventHandler(this.locationMenu_Delete_Click);
            // 
            // labelAttributes
            // 
            resources.ApplyResources(this.labelAttributes, "labelAttributes");
            this.tableLayoutPanel1.SetColumnSpan(this.labelAttributes, 2);
            this.labelAttributes.Name = "labelAttributes";
            // 
            // labelType
            // 
            resources.ApplyResources(this.labelType, "labelType");
            this.labelType.Name = "labelType";
            // 
            // selectType
            // 
            resources.ApplyResources(this.selectType, "selectType");
            this.selectType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.selectType.FormattingEnabled = true;
            this.selectType.Name = "selectType";
            this.selectType.SelectedIndexChanged += new System.EventHandler(this.selectType_SelectedIndexChanged);
            // 
            // labelPartNumber
            // 
            resources.ApplyResources(this.labelPartNumber, "labelPartNumber");
            this.labelPartNumber.Name = "labelPartNumber";
            // 
            // editPartNumber
            // 
            resources.ApplyResources(this.editPartNumber, "editPartNumber");
            this.editPartNumber.Name = "editPartNumber";
            // 
            // labelNotes
            // 
            resources.ApplyResources(this.labelNotes, "labelNotes");
            this.labelNotes.Name = "labelNotes";
            // 
            // editNotes
            // 
            this.editNotes.AcceptsReturn = true;
            resources.ApplyResources(this.editNotes, "editNotes");
            this.editNotes.Name = "editNotes";
            // 
            // tabPageInventory
            // 
            this.tabPageInventory.Controls.Add(this.layoutInventoryPage);
            resources.ApplyResources(this.tabPageInventory, "tabPageInventory");
            this.tabPageInventory.Name = "tabPageInventory";
            this.tabPageInventory.UseVisualStyleBackColor = true;
            // 
            // layoutInventoryPage
            // 
            resources.ApplyResources(this.layoutInventoryPage, "layoutInventoryPage");
            this.layoutInventoryPage.Controls.Add(this.groupInventoryAlert, 0, 1);
            this.layoutInventoryPage.Controls.Add(this.groupInventory, 0, 0);
            this.layoutInventoryPage.Name = "layoutInventoryPage";
            // 
            // groupInventoryAlert
            // 
            resources.ApplyResources(this.groupInventoryAlert, "groupInventoryAlert");
            this.groupInventoryAlert.Controls.Add(this.tableLayoutPanel4);
            this.groupInventoryAlert.Name = "groupInventoryAlert";
            this.groupInventoryAlert.TabStop = false;
            // 
            // tableLayoutPanel4
            // 
            resources.ApplyResources(this.tableLayoutPanel4, "tableLayoutPanel4");
            this.tableLayoutPanel4.Controls.Add(this.checkBoxInventoryAlert, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.flowLayoutPanel1, 1, 1);
            this.tableLayoutPanel4.Controls.Add(this.checkBoxInventoryRemind, 0, 1);
            this.tableLayoutPanel4.Controls.Add(this.flowLayoutPanel7, 1, 0);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            // 
            // checkBoxInventoryAlert
            // 
            resources.ApplyResources(this.checkBoxInventoryAlert, "checkBoxInventoryAlert");
            this.checkBoxInventoryAlert.Name = "checkBoxInventoryAlert";
            this.checkBoxInventoryAlert.UseVisualStyleBackColor = true;
            this.checkBoxInventoryAlert.CheckedChanged += new System.EventHandler(this.checkBoxInventoryWarn_CheckedChanged);
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.numericUpDownInventoryRemind);
            this.flowLayoutPanel1.Controls.Add(this.labelInventoryReminderUnits);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // numericUpDownInventoryRemind
            // 
            resources.ApplyResources(this.numericUpDownInventoryRemind, "numericUpDownInventoryRemind");
            this.numericUpDownInventoryRemind.Maximum = new decimal(new int[] {
            65536,
            0,
            0,
            0});
            this.numericUpDownInventoryRemind.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownInventoryRemind.Name = "numericUpDownInventoryRemind";
            this.numericUpDownInventoryRemind.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // labelInventoryReminderUnits
            // 
            resources.ApplyResources(this.labelInventoryReminderUnits, "labelInventoryReminderUnits");
            this.labelInventoryReminderUnits.Name = "labelInventoryReminderUnits";
            // 
            // checkBoxInventoryRemind
            // 
            resources.ApplyResources(this.checkBoxInventoryRemind, "checkBoxInventoryRemind");
            this.checkBoxInventoryRemind.Name = "checkBoxInventoryRemind";
            this.checkBoxInventoryRemind.UseVisualStyleBackColor = true;
            this.checkBoxInventoryRemind.CheckedChanged += new System.EventHandler(this.checkBoxInventoryRemind_CheckedChanged);
            // 
            // flowLayoutPanel7
            // 
            this.flowLayoutPanel7.Controls.Add(this.numericUpDownInventoryAlert);
            this.flowLayoutPanel7.Controls.Add(this.labelInventoryAlertUnits);
            resources.ApplyResources(this.flowLayoutPanel7, "flowLayoutPanel7");
            this.flowLayoutPanel7.Name = "flowLayoutPanel7";
            // 
            // numericUpDownInventoryAlert
            // 
            resources.ApplyResources(this.numericUpDownInventoryAlert, "numericUpDownInventoryAlert");
            this.numericUpDownInventoryAlert.Maximum = new decimal(new int[] {
            65536,
            0,
            0,
            0});
            this.numericUpDownInventoryAlert.Name = "numericUpDownInventoryAlert";
            // 
            // labelInventoryAlertUnits
            // 
            resources.ApplyResources(this.labelInventoryAlertUnits, "labelInventoryAlertUnits");
            this.labelInventoryAlertUnits.Name = "labelInventoryAlertUnits";
            // 
            // groupInventory
            // 
            resources.ApplyResources(this.groupInventory, "groupInventory");
            this.groupInventory.Controls.Add(this.inventoryGroupLayoutPanel);
            this.groupInventory.Name = "groupInventory";
            this.groupInventory.TabStop = false;
            // 
            // inventoryGroupLayoutPanel
            // 
            resources.ApplyResources(this.inventoryGroupLayoutPanel, "inventoryGroupLayoutPanel");
            this.inventoryGroupLayoutPanel.Controls.Add(this.comboBoxDefaultLocation, 1, 3);
            this.inventoryGroupLayoutPanel.Controls.Add(this.labelDefaultLocation, 0, 3);
            this.inventoryGroupLayoutPanel.Controls.Add(this.labelInventory, 0, 0);
            this.inventoryGroupLayoutPanel.Controls.Add(this.numericUpDownInventory, 1, 0);
            this.inventoryGroupLayoutPanel.Controls.Add(this.inventoryButtonFlowLayoutPanel, 0, 1);
            this.inventoryGroupLayoutPanel.Controls.Add(this.gridInventory, 0, 2);
            this.inventoryGroupLayoutPanel.Name = "inventoryGroupLayoutPanel";
            // 
            // comboBoxDefaultLocation
            // 
            this.comboBoxDefaultLocation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDefaultLocation.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxDefaultLocation, "comboBoxDefaultLocation");
            this.comboBoxDefaultLocation.Name = "comboBoxDefaultLocation";
            // 
            // labelDefaultLocation
            // 
            resources.ApplyResources(this.labelDefaultLocation, "labelDefaultLocation");
            this.labelDefaultLocation.Name = "labelDefaultLocation";
            // 
            // labelInventory
            // 
            resources.ApplyResources(this.labelInventory, "labelInventory");
            this.labelInventory.Name = "labelInventory";
            // 
            // numericUpDownInventory
            // 
            resources.ApplyResources(this.numericUpDownInventory, "numericUpDownInventory");
            this.numericUpDownInventory.Maximum = new decimal(new int[] {
            65536,
            0,
            0,
            0});
            this.numericUpDownInventory.Name = "numericUpDownInventory";
            // 
            // inventoryButtonFlowLayoutPanel
            // 
            this.inventoryGroupLayoutPanel.SetColumnSpan(this.inventoryButtonFlowLayoutPanel, 2);
            this.inventoryButtonFlowLayoutPanel.Controls.Add(this.buttonReceiveItem);
            this.inventoryButtonFlowLayoutPanel.Controls.Add(this.buttonUseItem);
            resources.ApplyResources(this.inventoryButtonFlowLayoutPanel, "inventoryButtonFlowLayoutPanel");
            this.inventoryButtonFlowLayoutPanel.Name = "inventoryButtonFlowLayoutPanel";
            // 
            // buttonReceiveItem
            // 
            resources.ApplyResources(this.buttonReceiveItem, "buttonReceiveItem");
            this.buttonReceiveItem.Name = "buttonReceiveItem";
            this.buttonReceiveItem.UseVisualStyleBackColor = true;
            this.buttonReceiveItem.Click += new System.EventHandler(this.buttonReceiveItem_Click);
            // 
            // buttonUseItem
            // 
            resources.ApplyResources(this.buttonUseItem, "buttonUseItem");
            this.buttonUseItem.Name = "buttonUseItem";
            this.buttonUseItem.UseVisualStyleBackColor = true;
            this.buttonUseItem.Click += new System.EventHandler(this.buttonUseItem_Click);
            // 
            // gridInventory
            // 
            this.gridInventory.AllowUserToAddRows = false;
            this.gridInventory.AllowUserToDeleteRows = false;
            this.gridInventory.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.gridInventory.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.gridInventory.BackgroundColor = System.Drawing.SystemColors.Control;
            this.gridInventory.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle4.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle4.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gridInventory.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle4;
            this.gridInventory.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridInventory.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.gridColumnLocation,
            this.gridColumnQuantity});
            this.inventoryGroupLayoutPanel.SetColumnSpan(this.gridInventory, 2);
            this.gridInventory.ContextMenuStrip = this.InventoryMenu;
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle5.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle5.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle5.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle5.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.gridInventory.DefaultCellStyle = dataGridViewCellStyle5;
            resources.ApplyResources(this.gridInventory, "gridInventory");
            this.gridInventory.Name = "gridInventory";
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle6.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle6.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle6.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle6.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle6.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gridInventory.RowHeadersDefaultCellStyle = dataGridViewCellStyle6;
            this.gridInventory.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.gridInventory_CellValidating);
            this.gridInventory.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridInventory_CellEndEdit);
            this.gridInventory.RowPostPaint += new System.Windows.Forms.DataGridViewRowPostPaintEventHandler(this.gridInventory_RowPostPaint);
            // 
            // gridColumnLocation
            // 
            this.gridColumnLocation.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.gridColumnLocation.DefaultCellStyle = dataGridViewCellStyle7;
            resources.ApplyResources(this.gridColumnLocation, "gridColumnLocation");
            this.gridColumnLocation.Name = "gridColumnLocation";
            this.gridColumnLocation.ReadOnly = true;
            this.gridColumnLocation.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.gridColumnLocation.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // gridColumnQuantity
            // 
            this.gridColumnQuantity.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            dataGridViewCellStyle8.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle8.NullValue = null;
            this.gridColumnQuantity.DefaultCellStyle = dataGridViewCellStyle8;
            resources.ApplyResources(this.gridColumnQuantity, "gridColumnQuantity");
            this.gridColumnQuantity.MaxInputLength = 10;
            this.gridColumnQuantity.Name = "gridColumnQuantity";
            this.gridColumnQuantity.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // InventoryMenu
            // 
            this.InventoryMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.inventoryMenu_ReceiveItem,
            this.inventoryMenu_UseItem,
            this.inventoryMenu_MoveItem});
            this.InventoryMenu.Name = "InventoryMenu";
            resources.ApplyResources(this.InventoryMenu, "InventoryMenu");
            this.InventoryMenu.Opening += new System.ComponentModel.CancelEventHandler(this.InventoryMenu_Opening);
            // 
            // inventoryMenu_ReceiveItem
            // 
            this.inventoryMenu_ReceiveItem.Name = "inventoryMenu_ReceiveItem";
            resources.ApplyResources(this.inventoryMenu_ReceiveItem, "inventoryMenu_ReceiveItem");
            this.inventoryMenu_ReceiveItem.Click += new System.EventHandler(this.inventoryMenu_AddInventory_Click);
            // 
            // inventoryMenu_UseItem
            // 
            this.inventoryMenu_UseItem.Name = "inventoryMenu_UseItem";
            resources.ApplyResources(this.inventoryMenu_UseItem, "inventoryMenu_UseItem");
            this.inventoryMenu_UseItem.Click += new System.EventHandler(this.inventoryMenu_RemoveInventory_Click);
            // 
            // inventoryMenu_MoveItem
            // 
            this.inventoryMenu_MoveItem.Name = "inventoryMenu_MoveItem";
            resources.ApplyResources(this.inventoryMenu_MoveItem, "inventoryMenu_MoveItem");
            this.inventoryMenu_MoveItem.Click += new System.EventHandler(this.inventoryMenu_MoveInventory_Click);
            // 
            // tabPageUsage
            // 
            this.tabPageUsage.Controls.Add(this.tableLayoutPanel2);
            resources.ApplyResources(this.tabPageUsage, "tabPageUsage");
            this.tabPageUsage.Name = "tabPageUsage";
            this.tabPageUsage.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.groupBoxItemUsage, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.groupLowLevel, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.groupCriticalLevel, 0, 2);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // groupBoxItemUsage
            // 
            resources.ApplyResources(this.groupBoxItemUsage, "groupBoxItemUsage");
            this.groupBoxItemUsage.Controls.Add(this.tableLayoutPanel3);
            this.groupBoxItemUsage.Name = "groupBoxItemUsage";
            this.groupBoxItemUsage.TabStop = false;
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.labelUsageTracking, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.flowLayoutPanel4, 1, 2);
            this.tableLayoutPanel3.Controls.Add(this.comboBoxUsageTracking, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.labelDisplayAs, 0, 1);
            this.tableLayoutPanel3.Controls.Add(this.comboBoxDisplayAs, 1, 1);
            this.tableLayoutPanel3.Controls.Add(this.labelEstimatedMaximum, 0, 2);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // labelUsageTracking
            // 
            resources.ApplyResources(this.labelUsageTracking, "labelUsageTracking");
            this.labelUsageTracking.Name = "labelUsageTracking";
            // 
            // flowLayoutPanel4
            // 
            resources.ApplyResources(this.flowLayoutPanel4, "flowLayoutPanel4");
            this.flowLayoutPanel4.Controls.Add(this.numericEstimatedMaximum);
            this.flowLayoutPanel4.Controls.Add(this.labelEstimatedUnits);
            this.flowLayoutPanel4.Name = "flowLayoutPanel4";
            // 
            // numericEstimatedMaximum
            // 
            resources.ApplyResources(this.numericEstimatedMaximum, "numericEstimatedMaximum");
            this.numericEstimatedMaximum.Maximum = new decimal(new int[] {
            65536,
            0,
            0,
            0});
            this.numericEstimatedMaximum.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericEstimatedMaximum.Name = "numericEstimatedMaximum";
            this.numericEstimatedMaximum.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericEstimatedMaximum.ValueChanged += new System.EventHandler(this.numericUpDownEstimatedTotal_ValueChanged);
            // 
            // labelEstimatedUnits
            // 
            resources.ApplyResources(this.labelEstimatedUnits, "labelEstimatedUnits");
            this.labelEstimatedUnits.Name = "labelEstimatedUnits";
            // 
            // comboBoxUsageTracking
            // 
            resources.ApplyResources(this.comboBoxUsageTracking, "comboBoxUsageTracking");
            this.comboBoxUsageTracking.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxUsageTracking.FormattingEnabled = true;
            this.comboBoxUsageTracking.Name = "comboBoxUsageTracking";
            this.comboBoxUsageTracking.SelectedIndexChanged += new System.EventHandler(this.comboBoxUsageTracking_SelectedIndexChanged);
            // 
            // labelDisplayAs
            // 
            resources.ApplyResources(this.labelDisplayAs, "labelDisplayAs");
            this.labelDisplayAs.Name = "labelDisplayAs";
            // 
            // comboBoxDisplayAs
            // 
            resources.ApplyResources(this.comboBoxDisplayAs, "comboBoxDisplayAs");
            this.comboBoxDisplayAs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDisplayAs.FormattingEnabled = true;
            this.comboBoxDisplayAs.Name = "comboBoxDisplayAs";
            this.comboBoxDisplayAs.SelectedIndexChanged += new System.EventHandler(this.comboBoxDisplayAs_SelectedIndexChanged);
            // 
            // labelEstimatedMaximum
            // 
            resources.ApplyResources(this.labelEstimatedMaximum, "labelEstimatedMaximum");
            this.labelEstimatedMaximum.Name = "labelEstimatedMaximum";
            // 
            // groupLowLevel
            // 
            this.groupLowLevel.Controls.Add(this.layoutLowLevel);
            resources.ApplyResources(this.groupLowLevel, "groupLowLevel");
            this.groupLowLevel.Name = "groupLowLevel";
            this.groupLowLevel.TabStop = false;
            // 
            // layoutLowLevel
            // 
            resources.ApplyResources(this.layoutLowLevel, "layoutLowLevel");
            this.layoutLowLevel.Controls.Add(this.flowLayoutPanel3, 1, 0);
            this.layoutLowLevel.Controls.Add(this.checkBoxAlertYellow, 0, 1);
            this.layoutLowLevel.Controls.Add(this.labelLowLevel, 0, 0);
            this.layoutLowLevel.Name = "layoutLowLevel";
            // 
            // flowLayoutPanel3
            // 
            resources.ApplyResources(this.flowLayoutPanel3, "flowLayoutPanel3");
            this.flowLayoutPanel3.Controls.Add(this.numericLevelYellow);
            this.flowLayoutPanel3.Controls.Add(this.labelUnitsLevelYellow);
            this.flowLayoutPanel3.Name = "flowLayoutPanel3";
            // 
            // numericLevelYellow
            // 
            resources.ApplyResources(this.numericLevelYellow, "numericLevelYellow");
            this.numericLevelYellow.Maximum = new decimal(new int[] {
            65536,
            0,
            0,
            0});
            this.numericLevelYellow.Name = "numericLevelYellow";
            this.numericLevelYellow.ValueChanged += new System.EventHandler(this.numericLevelYellow_ValueChanged);
            // 
            // labelUnitsLevelYellow
            // 
            resources.ApplyResources(this.labelUnitsLevelYellow, "labelUnitsLevelYellow");
            this.labelUnitsLevelYellow.Name = "labelUnitsLevelYellow";
            // 
            // checkBoxAlertYellow
            // 
            resources.ApplyResources(this.checkBoxAlertYellow, "checkBoxAlertYellow");
            this.layoutLowLevel.SetColumnSpan(this.checkBoxAlertYellow, 2);
            this.checkBoxAlertYellow.Name = "checkBoxAlertYellow";
            this.checkBoxAlertYellow.UseVisualStyleBackColor = true;
            this.checkBoxAlertYellow.CheckedChanged += new System.EventHandler(this.checkBoxPrinterWarn_CheckedChanged);
            // 
            // labelLowLevel
            // 
            resources.ApplyResources(this.labelLowLevel, "labelLowLevel");
            this.labelLowLevel.Name = "labelLowLevel";
            // 
            // groupCriticalLevel
            // 
            resources.ApplyResources(this.groupCriticalLevel, "groupCriticalLevel");
            this.groupCriticalLevel.Controls.Add(this.layoutCriticalLevel);
            this.groupCriticalLevel.Name = "groupCriticalLevel";
            this.groupCriticalLevel.TabStop = false;
            // 
            // layoutCriticalLevel
            // 
            resources.ApplyResources(this.layoutCriticalLevel, "layoutCriticalLevel");
            this.layoutCriticalLevel.Controls.Add(this.labelCriticalLevel, 0, 0);
            this.layoutCriticalLevel.Controls.Add(this.checkBoxAlertRed, 0, 1);
            this.layoutCriticalLevel.Controls.Add(this.flowLayoutPanel5, 1, 0);
            this.layoutCriticalLevel.Controls.Add(this.checkBoxUsageRemind, 0, 2);
            this.layoutCriticalLevel.Controls.Add(this.flowLayoutPanel2, 1, 2);
            this.layoutCriticalLevel.Name = "layoutCriticalLevel";
            // 
            // labelCriticalLevel
            // 
            resources.ApplyResources(this.labelCriticalLevel, "labelCriticalLevel");
            this.labelCriticalLevel.Name = "labelCriticalLevel";
            // 
            // checkBoxAlertRed
            // 
            resources.ApplyResources(this.checkBoxAlertRed, "checkBoxAlertRed");
            this.layoutCriticalLevel.SetColumnSpan(this.checkBoxAlertRed, 2);
            this.checkBoxAlertRed.Name = "checkBoxAlertRed";
            this.checkBoxAlertRed.UseVisualStyleBackColor = true;
            this.checkBoxAlertRed.CheckedChanged += new System.EventHandler(this.checkBoxAlertRed_CheckedChanged);
            // 
            // flowLayoutPanel5
            // 
            resources.ApplyResources(this.flowLayoutPanel5, "flowLayoutPanel5");
            this.flowLayoutPanel5.Controls.Add(this.numericLevelRed);
            this.flowLayoutPanel5.Controls.Add(this.labelUnitsLevelRed);
            this.flowLayoutPanel5.Name = "flowLayoutPanel5";
            // 
            // numericLevelRed
            // 
            resources.ApplyResources(this.numericLevelRed, "numericLevelRed");
            this.numericLevelRed.Maximum = new decimal(new int[] {
            65536,
            0,
            0,
            0});
            this.numericLevelRed.Name = "numericLevelRed";
            this.numericLevelRed.ValueChanged += new System.EventHandler(this.numericLevelRed_ValueChanged);
            // 
            // labelUnitsLevelRed
            // 
            resources.ApplyResources(this.labelUnitsLevelRed, "labelUnitsLevelRed");
            this.labelUnitsLevelRed.Name = "labelUnitsLevelRed";
            // 
            // checkBoxUsageRemind
            // 
            resources.ApplyResources(this.checkBoxUsageRemind, "checkBoxUsageRemind");
            this.checkBoxUsageRemind.Name = "checkBoxUsageRemind";
            this.checkBoxUsageRemind.UseVisualStyleBackColor = true;
            this.checkBoxUsageRemind.CheckedChanged += new System.EventHandler(this.checkBoxPrinterRemind_CheckedChanged);
            // 
            // flowLayoutPanel2
            // 
            resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
            this.flowLayoutPanel2.Controls.Add(this.numericUpDownUsageRemind);
            this.flowLayoutPanel2.Controls.Add(this.labelReminderUnits);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            // 
            // numericUpDownUsageRemind
            // 
            resources.ApplyResources(this.numericUpDownUsageRemind, "numericUpDownUsageRemind");
            this.numericUpDownUsageRemind.Maximum = new decimal(new int[] {
            65536,
            0,
            0,
            0});
            this.numericUpDownUsageRemind.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownUsageRemind.Name = "numericUpDownUsageRemind";
            this.numericUpDownUsageRemind.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownUsageRemind.ValueChanged += new System.EventHandler(this.numericUpDownUsageRemind_ValueChanged);
            // 
            // labelReminderUnits
            // 
            resources.ApplyResources(this.labelReminderUnits, "labelReminderUnits");
            this.labelReminderUnits.Name = "labelReminderUnits";
            // 
            // errorProvider1
            // 
            this.errorProvider1.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider1.ContainerControl = this;
            // 
            // buttonHelp
            // 
            resources.ApplyResources(this.buttonHelp, "buttonHelp");
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            // 
            // flowLayoutPanel6
            // 
            resources.ApplyResources(this.flowLayoutPanel6, "flowLayoutPanel6");
            this.flowLayoutPanel6.Controls.Add(this.buttonHelp);
            this.flowLayoutPanel6.Controls.Add(this.buttonCancel);
            this.flowLayoutPanel6.Controls.Add(this.buttonOK);
            this.flowLayoutPanel6.Name = "flowLayoutPanel6";
            // 
            // layoutDialog
            // 
            resources.ApplyResources(this.layoutDialog, "layoutDialog");
            this.layoutDialog.Controls.Add(this.flowLayoutPanel6, 0, 1);
            this.layoutDialog.Controls.Add(this.tabItem, 0, 0);
            this.layoutDialog.Name = "layoutDialog";
            // 
            // ItemPropertiesForm
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.layoutDialog);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ItemPropertiesForm_FormClosing);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.ItemPropertiesForm_HelpRequested);
            this.Name = "ItemPropertiesForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.ItemPropertiesForm_Load);
            this.tabItem.ResumeLayout(false);
            this.tabPageItem.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridAttributes)).EndInit();
            this.AttributeMenu.ResumeLayout(false);
            this.tabPageInventory.ResumeLayout(false);
            this.tabPageInventory.PerformLayout();
            this.layoutInventoryPage.ResumeLayout(false);
            this.layoutInventoryPage.PerformLayout();
            this.groupInventoryAlert.ResumeLayout(false);
            this.groupInventoryAlert.PerformLayout();
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel4.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownInventoryRemind)).EndInit();
            this.flowLayoutPanel7.ResumeLayout(false);
            this.flowLayoutPanel7.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownInventoryAlert)).EndInit();
            this.groupInventory.ResumeLayout(false);
            this.groupInventory.PerformLayout();
            this.inventoryGroupLayoutPanel.ResumeLayout(false);
            this.inventoryGroupLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownInventory)).EndInit();
            this.inventoryButtonFlowLayoutPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridInventory)).EndInit();
            this.InventoryMenu.ResumeLayout(false);
            this.tabPageUsage.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.groupBoxItemUsage.ResumeLayout(false);
            this.groupBoxItemUsage.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.flowLayoutPanel4.ResumeLayout(false);
            this.flowLayoutPanel4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericEstimatedMaximum)).EndInit();
            this.groupLowLevel.ResumeLayout(false);
            this.groupLowLevel.PerformLayout();
            this.layoutLowLevel.ResumeLayout(false);
            this.layoutLowLevel.PerformLayout();
            this.flowLayoutPanel3.ResumeLayout(false);
            this.flowLayoutPanel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericLevelYellow)).EndInit();
            this.groupCriticalLevel.ResumeLayout(false);
            this.groupCriticalLevel.PerformLayout();
            this.layoutCriticalLevel.ResumeLayout(false);
            this.layoutCriticalLevel.PerformLayout();
            this.flowLayoutPanel5.ResumeLayout(false);
            this.flowLayoutPanel5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericLevelRed)).EndInit();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownUsageRemind)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.flowLayoutPanel6.ResumeLayout(false);
            this.layoutDialog.ResumeLayout(false);
            this.layoutDialog.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.TextBox editDescription;
        private System.Windows.Forms.TabControl tabItem;
        private System.Windows.Forms.TabPage tabPageItem;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TabPage tabPageUsage;
        private System.Windows.Forms.Label labelNotes;
        private System.Windows.Forms.Label labelType;
        private System.Windows.Forms.ComboBox selectType;
        private System.Windows.Forms.DataGridView gridInventory;
        private System.Windows.Forms.TabPage tabPageInventory;
        private System.Windows.Forms.ContextMenuStrip InventoryMenu;
        private System.Windows.Forms.ToolStripMenuItem inventoryMenu_ReceiveItem;
        private System.Windows.Forms.ToolStripMenuItem inventoryMenu_MoveItem;
        private System.Windows.Forms.ToolStripMenuItem inventoryMenu_UseItem;
        private System.Windows.Forms.Label labelUsageTracking;
        private System.Windows.Forms.Label labelDisplayAs;
        private System.Windows.Forms.GroupBox groupBoxItemUsage;
        private System.Windows.Forms.GroupBox groupInventoryAlert;
        private System.Windows.Forms.NumericUpDown numericUpDownInventoryRemind;
        private System.Windows.Forms.NumericUpDown numericUpDownInventoryAlert;
        private System.Windows.Forms.CheckBox checkBoxInventoryRemind;
        private System.Windows.Forms.CheckBox checkBoxInventoryAlert;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.CheckBox checkBoxAlertYellow;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Label labelInventoryReminderUnits;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
        private System.Windows.Forms.NumericUpDown numericLevelYellow;
        private System.Windows.Forms.Label labelUnitsLevelYellow;
        private System.Windows.Forms.CheckBox checkBoxUsageRemind;
        private System.Windows.Forms.Label labelEstimatedMaximum;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel4;
        private System.Windows.Forms.NumericUpDown numericEstimatedMaximum;
        private System.Windows.Forms.Label labelEstimatedUnits;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.NumericUpDown numericUpDownUsageRemind;
        private System.Windows.Forms.Label labelReminderUnits;
        private System.Windows.Forms.TableLayoutPanel layoutInventoryPage;
        private System.Windows.Forms.ComboBox comboBoxUsageTracking;
        private System.Windows.Forms.ComboBox comboBoxDisplayAs;
        private System.Windows.Forms.GroupBox groupInventory;
        private System.Windows.Forms.Label labelPartNumber;
        private System.Windows.Forms.TextBox editPartNumber;
        private System.Windows.Forms.DataGridView gridAttributes;
        private System.Windows.Forms.DataGridViewTextBoxColumn gridColumnAttribute;
        private System.Windows.Forms.DataGridViewTextBoxColumn gridColumnValue;
        private System.Windows.Forms.Label labelAttributes;
        private System.Windows.Forms.TextBox editNotes;
        private System.Windows.Forms.GroupBox groupLowLevel;
        private System.Windows.Forms.TableLayoutPanel layoutLowLevel;
        private System.Windows.Forms.GroupBox groupCriticalLevel;
        private System.Windows.Forms.TableLayoutPanel layoutCriticalLevel;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel5;
        private System.Windows.Forms.NumericUpDown numericLevelRed;
        private System.Windows.Forms.Label labelUnitsLevelRed;
        private System.Windows.Forms.Label labelLowLevel;
        private System.Windows.Forms.Label labelCriticalLevel;
        private System.Windows.Forms.CheckBox checkBoxAlertRed;
        private System.Windows.Forms.Label labelDefaultLocation;
        private System.Windows.Forms.ComboBox comboBoxDefaultLocation;
        private System.Windows.Forms.Label labelInventory;
        private System.Windows.Forms.NumericUpDown numericUpDownInventory;
        private System.Windows.Forms.Button buttonHelp;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel6;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel7;
        private System.Windows.Forms.Label labelInventoryAlertUnits;
        private System.Windows.Forms.TableLayoutPanel layoutDialog;
        private System.Windows.Forms.DataGridViewTextBoxColumn gridColumnLocation;
        private System.Windows.Forms.DataGridViewTextBoxColumn gridColumnQuantity;
        private System.Windows.Forms.TableLayoutPanel inventoryGroupLayoutPanel;
        private System.Windows.Forms.FlowLayoutPanel inventoryButtonFlowLayoutPanel;
        private System.Windows.Forms.Button buttonReceiveItem;
        private System.Windows.Forms.Button buttonUseItem;
        private System.Windows.Forms.ContextMenuStrip AttributeMenu;
        private System.Windows.Forms.ToolStripMenuItem attributeMenu_Insert;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem attributeMenu_MoveUp;
        private System.Windows.Forms.ToolStripMenuItem attributeMenu_MoveDown;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem attributeMenu_Delete;
    }
}
