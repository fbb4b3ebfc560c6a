/*
 * A dialog for editing the list of inventory item types in a grid. On load it copies the item type
 * rows not flagged as deleted into a private dataset, fills the grid with localized names and
 * sorts it by display order. Inserts, reorders and edits happen only in the grid, while deletions
 * set the dataset row's Deleted flag instead of removing it. On OK, UpdateDataSet writes the grid
 * back into the dataset, and only the changes are passed to SaveItemTypes. Predefined types are
 * read-only and cannot be deleted, and types used by an item definition cannot be deleted or have
 * their type or category edited.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Maestro.Application.Properties;

using Seagull.Framework.Controls;
using Seagull.Framework.Utility;
using Maestro.Library;

namespace Maestro.Application.Inventory
{
	public class DefineTypesForm : FrameworkForm
	{
		#region Windows Form Designer generated code

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.DataGridView gridTypes;
		private System.Windows.Forms.TableLayoutPanel layoutDialog;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.ContextMenuStrip typeMenu;
		private System.Windows.Forms.ToolStripMenuItem typeMenu_Insert;
		private System.Windows.Forms.ToolStripMenuItem typeMenu_MoveUp;
		private System.Windows.Forms.ToolStripMenuItem typeMenu_MoveDown;
		private System.Windows.Forms.ToolStripSeparator typeMenu_Separator;
		private System.Windows.Forms.ToolStripMenuItem typeMenu_Delete;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.FlowLayoutPanel layoutButtons;
		private System.Windows.Forms.Button buttonHelp;
		private System.Windows.Forms.DataGridViewTextBoxColumn columnType;
		private System.Windows.Forms.DataGridViewComboBoxColumn columnCategory;
		private System.Windows.Forms.DataGridViewTextBoxColumn columnComment;
		private System.Windows.Forms.DataGridViewTextBoxColumn columnGuid;
		private System.Windows.Forms.DataGridViewTextBoxColumn columnDisplayOrder;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DefineTypesForm));
			this.gridTypes = new System.Windows.Forms.DataGridView();
			this.typeMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.typeMenu_Insert = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.typeMenu_MoveUp = new System.Windows.Forms.ToolStripMenuItem();
			this.typeMenu_MoveDown = new System.Windows.Forms.ToolStripMenuItem();
			this.typeMenu_Separator = new System.Windows.Forms.ToolStripSeparator();
			this.typeMenu_Delete = new System.Windows.Forms.ToolStripMenuItem();
			this.layoutDialog = new System.Windows.Forms.TableLayoutPanel();
			this.layoutButtons = new System.Windows.Forms.FlowLayoutPanel();
			this.buttonHelp = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.columnType = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.columnCategory = new System.Windows.Forms.DataGridViewComboBoxColumn();
			this.columnComment = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.columnGuid = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.columnDisplayOrder = new System.Windows.Forms.DataGridViewTextBoxColumn();
			((System.ComponentModel.ISupportInitialize)(this.gridTypes)).BeginInit();
			this.typeMenu.SuspendLayout();
			this.layoutDialog.SuspendLayout();
			this.layoutButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// gridTypes
			// 
			resources.ApplyResources(this.gridTypes, "gridTypes");
			this.gridTypes.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.gridTypes.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.columnType,
			this.columnCategory,
			this.columnComment,
			this.columnGuid,
			this.columnDisplayOrder});
			this.gridTypes.ContextMenuStrip = this.typeMenu;
			this.gridTypes.Name = "gridTypes";
			this.gridTypes.UserDeletingRow += new System.Windows.Forms.DataGridViewRowCancelEventHandler(this.gridTypes_UserDeletingRow);
			this.gridTypes.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.gridTypes_CellBeginEdit);
			this.gridTypes.UserDeletedRow += new System.Windows.Forms.DataGridViewRowEventHandler(this.gridTypes_UserDeletedRow);
			// 
			// typeMenu
			// 
			this.typeMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.typeMenu_Insert,
			this.toolStripSeparator1,
			this.typeMenu_MoveUp,
			this.typeMenu_MoveDown,
			this.typeMenu_Separator,
			this.typeMenu_Delete});
			this.typeMenu.Name = "typeMenu";
			resources.ApplyResources(this.typeMenu, "typeMenu");
			this.typeMenu.Opening += new System.ComponentModel.CancelEventHandler(this.typeMenu_Opening);
			// 
			// typeMenu_Insert
			// 
			this.typeMenu_Insert.Name = "typeMenu_Insert";
			resources.ApplyResources(this.typeMenu_Insert, "typeMenu_Insert");
			this.typeMenu_Insert.Click += new System.EventHandler(this.typeMenu_Insert_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// 
			// typeMenu_MoveUp
			// 
			this.typeMenu_MoveUp.Name = "typeMenu_MoveUp";
			resources.ApplyResources(this.typeMenu_MoveUp, "typeMenu_MoveUp");
			this.typeMenu_MoveUp.Click += new System.EventHandler(this.typeMenu_MoveUp_Click);
			// 
			// typeMenu_MoveDown
			// 
			this.typeMenu_MoveDown.Name = "typeMenu_MoveDown";
			resources.ApplyResources(this.typeMenu_MoveDown, "typeMenu_MoveDown");
			this.typeMenu_MoveDown.Click += new System.EventHandler(this.typeMenu_MoveDown_Click);
			// 
			// typeMenu_Separator
			// 
			this.typeMenu_Separator.Name = "typeMenu_Separator";
			resources.ApplyResources(this.typeMenu_Separator, "typeMenu_Separator");
			// 
			// typeMenu_Delete
			// 
			this.typeMenu_Delete.Name = "typeMenu_Delete";
			resources.ApplyResources(this.typeMenu_Delete, "typeMenu_Delete");
			this.typeMenu_Delete.Click += new System.EventHandler(this.typeMenu_Delete_Click);
			// 
			// layoutDialog
			// 
			resources.ApplyResources(this.layoutDialog, "layoutDialog");
			this.layoutDialog.Controls.Add(this.gridTypes, 0, 0);
			this.layoutDialog.Controls.Add(this.layoutButtons, 0, 1);
			this.layoutDialog.Name = "layoutDialog";
			// 
			// layoutButtons
			// 
			resources.ApplyResources(this.layoutButtons, "layoutButtons");
			this.layoutButtons.Controls.Add(this.buttonHelp);
			this.layoutButtons.Controls.Add(this.buttonCancel);
			this.layoutButtons.Controls.Add(this.buttonOK);
			this.layoutButtons.Name = "layoutButtons";
			// 
			// buttonHelp
			// 
			resources.ApplyResources(this.buttonHelp, "buttonHelp");
			this.buttonHelp.Name = "buttonHelp";
			this.buttonHelp.UseVisualStyleBackColor = true;
			this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
			// 
			// buttonCancel
			// 
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// buttonOK
			// 
			resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// columnType
			// 
			this.columnType.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.columnType.FillWeight = 80F;
			resources.ApplyResources(this.columnType, "columnType");
			this.columnType.Name = "columnType";
			// 
			// columnCategory
			// 
			this.columnCategory.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.columnCategory.DisplayStyleForCurrentCellOnly = true;
			this.columnCategory.FillWeight = 80F;
			resources.ApplyResources(this.columnCategory, "columnCategory");
			this.columnCategory.Items.AddRange(new object[] {
			"Media",
			"Pigment",
			"Hardware"});
			this.columnCategory.Name = "columnCategory";
			this.columnCategory.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			this.columnCategory.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			// 
			// columnComment
			// 
			this.columnComment.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.columnComment.FillWeight = 200F;
			resources.ApplyResources(this.columnComment, "columnComment");
			this.columnComment.Name = "columnComment";
			// 
			// columnGuid
			// 
			resources.ApplyResources(this.columnGuid, "columnGuid");
			this.columnGuid.Name = "columnGuid";
			// 
			// columnDisplayOrder
			// 
			resources.ApplyResources(this.columnDisplayOrder, "columnDisplayOrder");
			this.columnDisplayOrder.Name = "columnDisplayOrder";
			// 
			// DefineTypesForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DefineTypesForm_FormClosing);
			this.Controls.Add(this.layoutDialog);
			this.Name = "DefineTypesForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.DefineTypesForm_Load);
			this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.DefineTypesForm_HelpRequested);
			((System.ComponentModel.ISupportInitialize)(this.gridTypes)).EndInit();
			this.typeMenu.ResumeLayout(false);
			this.layoutDialog.ResumeLayout(false);
			this.layoutDialog.PerformLayout();
			this.layoutButtons.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		/// <summary>
		/// _dataSet is a working copy, so grid edits reach the inventory manager only through the
		/// changes sent on OK.
		/// </summary>
		private InventoryManager _inventoryManager = InventoryManager.Instance;
		private NetworkDataSet _dataSet = new NetworkDataSet();
		/// <summary>
		/// Index of the row under the mouse when the context menu opened, or -1. The menu click
		/// handlers read it, so typeMenu_Opening must set it first.
		/// </summary>
		private int _currentRowSelected = -1;

		public DefineTypesForm()
		{
			InitializeComponent();

			// Placement is stored under the form's Name and saved again in
			// DefineTypesForm_FormClosing.
			WindowUtility.LoadPosition(this, Name);
		}

		#region Form Event Handlers

		private void DefineTypesForm_Load(object sender, EventArgs e)
		{
			// The hidden GUID column links each grid row to its dataset row, and the hidden order
			// column is the sort key.
			gridTypes.Columns[GridColumnIndex.TypeGuid].Visible = false;
			gridTypes.Columns[GridColumnIndex.DisplayOrder].Visible = false;

			NetworkDataSet itemTypeDataSet = _inventoryManager.GetItemTypes();

			// The designer's fixed category names are replaced with localized ones, so cell values
			// are localized and must be unlocalized before saving.
			columnCategory.Items.Clear();
			columnCategory.Items.Add(InventoryUtility.GetLocalizedItemCategory("Media"));
			columnCategory.Items.Add(InventoryUtility.GetLocalizedItemCategory("Pigment"));
			columnCategory.Items.Add(InventoryUtility.GetLocalizedItemCategory("Hardware"));

			if (itemTypeDataSet != null)
			{
				// Takes only rows whose Deleted column is false, ordered by DisplayOrder.
				NetworkDataSet.ItemTypeRow[] tableRows = itemTypeDataSet.ItemType.Select("Deleted = 'false'", "DisplayOrder ASC") as NetworkDataSet.ItemTypeRow[];

				foreach (NetworkDataSet.ItemTypeRow row in tableRows)
				{
                    _dataSet.ItemType.ImportRow(row);
				}

				// Marks the imported rows unchanged, so GetChanges in buttonOK_Click returns only
				// the edits made in this dialog.
				_dataSet.AcceptChanges();

				FillGrid();
				gridTypes.Sort(gridTypes.Columns[GridColumnIndex.DisplayOrder], ListSortDirection.Ascending);
			}
		}

		/// <summary>
		/// Rebuilds the grid from _dataSet, skipping rows flagged Deleted. Null category or comment
		/// cells stay empty. Predefined types get read-only rows.
		/// </summary>
		private void FillGrid()
		{
			gridTypes.Rows.Clear();

			foreach (NetworkDataSet.ItemTypeRow row in _dataSet.ItemType.Rows)
			{
				if (!row.Deleted)
				{
					int rowIndex = gridTypes.Rows.Add();

					gridTypes.Rows[rowIndex].Cells[GridColumnIndex.Type].Value = InventoryUtility.GetLocalizedItemType(row.Type);
					if (!row.IsCategoryNull())
					{
						gridTypes.Rows[rowIndex].Cells[GridColumnIndex.Category].Value = InventoryUtility.GetLocalizedItemCategory(row.Category);
					}
					if (!row.IsCommentsNull())
					{
						gridTypes.Rows[rowIndex].Cells[GridColumnIndex.Comments].Value = row.Comments;
					}
					gridTypes.Rows[rowIndex].Cells[GridColumnIndex.TypeGuid].Value = row.TypeGuid;
					gridTypes.Rows[rowIndex].Cells[GridColumnIndex.DisplayOrder].Value = row.DisplayOrder;

					if (InventoryUtility.IsPredefinedItemType(row.Type))
					{
						gridTypes.Rows[rowIndex].ReadOnly = true;
					}
				}
			}
		}

		/// <summary>
		/// Walks the grid top to bottom, skipping the placeholder row for new entries. A row with a
		/// GUID updates its dataset row, and a row without one becomes a new dataset row.
		/// historicTypes holds the localized names already seen, so a new row whose name matches an
		/// earlier row is skipped.
		/// </summary>
		private void UpdateDataSet()
		{
			List<string> historicTypes = new List<string>();
			foreach (DataGridViewRow gridRow in gridTypes.Rows)
			{
				if (!gridRow.IsNewRow)
				{
                    // first deal with the ones we have updated already
					if (!string.IsNullOrEmpty(gridRow.Cells[GridColumnIndex.TypeGuid].Value as string))
					{
						string guid = gridRow.Cells[GridColumnIndex.TypeGuid].Value as string;
						NetworkDataSet.ItemTypeRow updateRow = _dataSet.ItemType.FindByTypeGuid(guid);

						string cellType = gridRow.Cells[GridColumnIndex.Type].Value as string;
						string cellCategory = gridRow.Cells[GridColumnIndex.Category].Value as string;
						string cellComments = gridRow.Cells[GridColumnIndex.Comments].Value as string;

						if (cellComments == null)
						{
							cellComments = "";
						}

						// A row whose type or category is blank leaves its dataset row unchanged.
						// It does not delete it.
						if (!string.IsNullOrEmpty(cellType) && !string.IsNullOrEmpty(cellCategory))
						{
							historicTypes.Add(cellType);

							cellType = InventoryUtility.GetUnlocalizedItemType(cellType);
							cellCategory = InventoryUtility.GetUnlocalizedItemCategory(cellCategory);

							// Each field is written only when it differs from the current value.
							if (updateRow.Type != cellType)
							{
                                updateRow.Type = cellType;
							}
							if (updateRow.Category != cellCategory)
							{
                                updateRow.Category = cellCategory;
							}
							if (updateRow.IsCommentsNull() || updateRow.Comments != cellComments)
							{
                                updateRow.Comments = cellComments;
							}
							// Display order is the grid position. For example, a row moved from
							// index 2 up to 1 gets DisplayOrder 1.
							if (updateRow.DisplayOrder != gridRow.Index)
							{
                                updateRow.DisplayOrder = gridRow.Index;
							}
						}
					}
					// deal with the new ones
					else
					{
						// The new row is added to the table only if its type and category are both
						// filled, it is not a duplicate of an earlier row, and it is not a
						// predefined type. Otherwise it is discarded.
						NetworkDataSet.ItemTypeRow newRow = _dataSet.ItemType.NewItemTypeRow();

						// The "B" format produces a GUID wrapped in braces.
						newRow.TypeGuid = Guid.NewGuid().ToString("B");
						string cellType = gridRow.Cells[GridColumnIndex.Type].Value as string;
						string cellCategory = gridRow.Cells[GridColumnIndex.Category].Value as string;
						string cellComments = gridRow.Cells[GridColumnIndex.Comments].Value as string;

						if (cellComments == null)
						{
							cellComments = "";
						}

						// we really don't want to add a type which is null or empty
						if (!string.IsNullOrEmpty(cellType) && !string.IsNullOrEmpty(cellCategory) && !historicTypes.Contains(cellType) && !InventoryUtility.IsPredefinedItemType(InventoryUtility.GetUnlocalizedItemType(cellType)))
						{
							historicTypes.Add(cellType);

							cellType = InventoryUtility.GetUnlocalizedItemType(cellType);
							cellCategory = InventoryUtility.GetUnlocalizedItemCategory(cellCategory);

							newRow.Type = cellType;
							newRow.Category = cellCategory;
							newRow.Comments = cellComments;
							newRow.DisplayOrder = gridRow.Index;
							newRow.Deleted = false;

							_dataSet.ItemType.AddItemTypeRow(newRow);
						}
					}
				}
			}
		}

		#endregion


		#region changed handling

		/// <summary>
		/// The button's DialogResult is OK, so the dialog closes after this handler. GetChanges
		/// returns null when nothing changed, and then nothing is saved.
		/// </summary>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			UpdateDataSet();

			NetworkDataSet dataSetChanges = _dataSet.GetChanges() as NetworkDataSet;
			if (dataSetChanges != null)
			{
				_inventoryManager.SaveItemTypes(dataSetChanges);
			}
		}

		#endregion

		#region help buttons

		private void buttonHelp_Click(object sender, EventArgs e)
		{
			// Routes the button through the same HelpRequested handler that F1 uses.
			OnHelpRequested(new HelpEventArgs(Control.MousePosition));
		}

		private void DefineTypesForm_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			HelpUtility.ShowTopic("DefineTypesForm.html");
			// Marks the request handled so it is not passed on to parent controls.
			hlpevent.Handled = true;
		}

		#endregion

		#region Grid Events

		/// <summary>
		/// These indexes must match the column order added in InitializeComponent.
		/// </summary>
		private static class GridColumnIndex
		{
			public static int Type = 0;
			public static int Category = 1;
			public static int Comments = 2;

			public static int TypeGuid = 3;
			public static int DisplayOrder = 4;
		}

		/// <summary>
		/// Runs when the user deletes a row from the keyboard. Predefined types are always refused.
		/// Other types go through ConfirmDelete, which also refuses types in use. Rows with an
		/// empty type are deleted without a prompt.
		/// </summary>
		private void gridTypes_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
		{
			string typeName = e.Row.Cells[GridColumnIndex.Type].Value as string;

			if (!string.IsNullOrEmpty(typeName))
			{
				if (InventoryUtility.IsPredefinedItemType(InventoryUtility.GetUnlocalizedItemType(typeName)) || !ConfirmDelete(typeName))
				{
					e.Cancel = true;
				}
			}
		}

		/// <summary>
		/// Sets the dataset row's Deleted flag rather than removing it, so the deletion travels as
		/// a change on save. Unsaved rows have no GUID and nothing to flag.
		/// </summary>
		private void gridTypes_UserDeletedRow(object sender, DataGridViewRowEventArgs e)
		{
			if (!string.IsNullOrEmpty(e.Row.Cells[GridColumnIndex.TypeGuid].Value as string))
			{
				NetworkDataSet.ItemTypeRow row = _dataSet.ItemType.FindByTypeGuid(e.Row.Cells[GridColumnIndex.TypeGuid].Value as string);
				if (row != null)
				{
					row.Deleted = true;
				}
			}
		}

		#endregion

		#region Type Menu

		/// <summary>
		/// Finds the row under the mouse, and cancels the menu when there is none or it is the
		/// placeholder row.
		/// </summary>
		private void typeMenu_Opening(object sender, CancelEventArgs e)
		{
			_currentRowSelected = -1;
			Point clientPoint = gridTypes.PointToClient(Control.MousePosition);
			DataGridView.HitTestInfo hitTest = gridTypes.HitTest(clientPoint.X, clientPoint.Y);

			if ((hitTest != null) && (hitTest.RowIndex >= 0))
			{
				_currentRowSelected = hitTest.RowIndex;
			}

			// If we didn't find a valid row, cancel the menu.
			if (_currentRowSelected == -1 || gridTypes.Rows[_currentRowSelected].IsNewRow)
			{
				e.Cancel = true;

				// If we didn't find a valid row, exit this routine.
				return;
			}

			// Select the clicked row
			gridTypes.ClearSelection();
			gridTypes.Rows[_currentRowSelected].Selected = true;

			typeMenu_Insert.Enabled = (_currentRowSelected >= 0);
			typeMenu_MoveUp.Enabled = (_currentRowSelected > 0);
			// The placeholder row is counted, so the last real row is Count - 2. For example, with
			// 3 real rows (Count 4), Move Down is enabled for indexes 0 and 1.
			typeMenu_MoveDown.Enabled = ((_currentRowSelected >= 0) && (_currentRowSelected < gridTypes.Rows.Count - 2));

			// Only types that are not predefined can be deleted
			string currentType = gridTypes.Rows[_currentRowSelected].Cells[GridColumnIndex.Type].Value as string;
			bool typeIsEditable = !InventoryUtility.IsPredefinedItemType(InventoryUtility.GetUnlocalizedItemType(currentType));
			typeMenu_Delete.Enabled = ((_currentRowSelected >= 0) ? typeIsEditable : false);

			typeMenu_Separator.Available = typeMenu_Delete.Available;
		}

		private void typeMenu_Insert_Click(object sender, EventArgs e)
		{
			// Insert the row before this type
			gridTypes.Rows.Insert(_currentRowSelected, 1);
		}

		private void typeMenu_MoveUp_Click(object sender, EventArgs e)
		{
			// Save Away selected row
			DataGridViewRow selectedRow = gridTypes.Rows[_currentRowSelected];

			// Remove Row - Automatically rebuilds indexes
			gridTypes.Rows.RemoveAt(_currentRowSelected);

			// Insert Row in one position higher
			gridTypes.Rows.Insert(_currentRowSelected - 1, selectedRow);
		}

		private void typeMenu_MoveDown_Click(object sender, EventArgs e)
		{
			// Save Away selected row
			DataGridViewRow selectedRow = gridTypes.Rows[_currentRowSelected];

			// Remove Row - Automatically rebuilds indexes
			gridTypes.Rows.RemoveAt(_currentRowSelected);

			// Insert Row in one position lower
			gridTypes.Rows.Insert(_currentRowSelected + 1, selectedRow);
		}

		/// <summary>
		/// Removing a row in code does not raise UserDeletingRow or UserDeletedRow, so confirmation
		/// and flagging are done here instead. The menu item is disabled for predefined types.
		/// </summary>
		private void typeMenu_Delete_Click(object sender, EventArgs e)
		{
			string typeName = gridTypes.Rows[_currentRowSelected].Cells[GridColumnIndex.Type].Value as string;
			if (string.IsNullOrEmpty(typeName) || ConfirmDelete(typeName))
			{
				string guid = gridTypes.Rows[_currentRowSelected].Cells[GridColumnIndex.TypeGuid].Value as string;
				NetworkDataSet.ItemTypeRow row = _dataSet.ItemType.FindByTypeGuid(guid);
				if (row != null)
				{
					row.Deleted = true;
				}

				gridTypes.Rows.RemoveAt(_currentRowSelected);
			}
		}

		#endregion

		/// <summary>
		/// A type that is in use gets a notice and returns false with no confirmation prompt.
		/// Otherwise the user is asked to confirm.
		/// </summary>
		private bool ConfirmDelete(string type)
		{
			if (TypeInUse(type))
			{
				MessageBox.Show(Resources.typeInUse, Resources.defineTypes, MessageBoxButtons.OK);
				return false;
			}

			string message = string.Format(Resources.confirmDelete, type);
			return MessageUtility.Confirm(message, MessageID.DeleteInventoryType);
		}

		/// <summary>
		/// Compares the unlocalized name with the Type of every item definition row and stops at
		/// the first match.
		/// </summary>
		private bool TypeInUse(string type)
		{
			bool found = false;
			foreach (NetworkDataSet.ItemDefinitionRow row in InventoryManager.Instance.GetAllItemDefinitionRows())
			{
				if (row.Type.Equals(InventoryUtility.GetUnlocalizedItemType(type)))
				{
					found = true;
					break;
				}
			}

			return found;
		}

		/// <summary>
		/// Only the Type and Category cells of an in-use type are locked, and its comments stay
		/// editable.
		/// </summary>
		private void gridTypes_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
		{
			if (e.ColumnIndex == GridColumnIndex.Type || e.ColumnIndex == GridColumnIndex.Category)
			{
				string typeName = gridTypes.Rows[e.RowIndex].Cells[GridColumnIndex.Type].Value as string;
				if (!string.IsNullOrEmpty(typeName) && TypeInUse(typeName))
				{
					MessageBox.Show(Resources.typeInUse, Resources.defineTypes, MessageBoxButtons.OK);
					e.Cancel = true;
				}
			}
		}

		private void DefineTypesForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Stores placement under the same key used by LoadPosition in the constructor.
			WindowUtility.SavePosition(this, Name);
		}
	}
}
