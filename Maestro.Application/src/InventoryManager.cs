/*
 * Keeps the program's inventory data in memory as one shared NetworkDataSet: item definitions,
 * item types, locations, inventory rows and item associations. Removals are soft: the row stays,
 * gets its Deleted flag set and a new LastUpdatedTicks stamp, and is then a pending modification.
 * ApplyInventoryChanges sends all pending rows to the print manager through PrintManagerProxy,
 * then accepts only the rows that have not changed since the send began. UpdateData merges data
 * coming in from outside and accepts only the rows the merge itself made pending, so local edits
 * are not lost. XML import and export and the usage gauge and tooltip markup are built on the same
 * tables.
 */
using System;
using System.Windows;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Xml;
using System.Diagnostics;
using BTS.Client;
using Maestro.Library;
using Maestro.Library.Networking;
using Maestro.Library.Configuration;
using Maestro.Application.Settings;
using Maestro.Application.Controls;

namespace Maestro.Application
{
    public class InventoryManager
    {
		/// <summary>
		/// Created once by the static constructor, which runs before the first access to Instance,
		/// so every caller shares this object and its data.
		/// </summary>
		private static readonly InventoryManager instance;
		/// <summary>
		/// Changes made here stay pending until ApplyInventoryChanges or UpdateData accepts them;
		/// the DataSet property hands out copies, while ResourceTable exposes the live table.
		/// </summary>
		private NetworkDataSet _dataSet;

		static InventoryManager()
		{
			instance = new InventoryManager();
		}

		public static InventoryManager Instance
		{
			get
			{
				return instance;
			}
		}

		/// <summary>
		/// Lock object used by the add, load, merge, update, apply and copy paths.
		/// </summary>
		private Object inventorySync = new Object();
		
		private InventoryManager()
		{
			_dataSet = new NetworkDataSet();
		}

		/// <summary>
		/// Doubles each single quote so the value cannot end the quoted literal inside a
		/// DataTable.Select filter: O'Neil becomes O''Neil; null stays null and concatenates as an
		/// empty string.
		/// </summary>
		private static string EscapeFilterValue(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Takes a snapshot of every Added, ModifiedCurrent or Deleted row in all tables, keyed by
		/// the row object. Deleted rows map to null because their values can no longer be read
		/// through ItemArray; other rows map to their current values, which lets the callers later
		/// tell whether a row changed after the snapshot.
		/// </summary>
		private Dictionary<DataRow, object[]> GetPendingRows()
		{
			Dictionary<DataRow, object[]> pending = new Dictionary<DataRow, object[]>();
			foreach (DataTable table in _dataSet.Tables)
			{
				foreach (DataRow row in table.Select(null, null, DataViewRowState.Added | DataViewRowState.ModifiedCurrent | DataViewRowState.Deleted))
				{
					pending[row] = row.RowState == DataRowState.Deleted ? null : row.ItemArray;
				}
			}
			return pending;
		}

		/// <summary>
		/// Compares element by element with object.Equals, so boxed numbers and strings compare by
		/// value; a length mismatch is false. Neither array may be null.
		/// </summary>
		private static bool SameValues(object[] a, object[] b)
		{
			if (a.Length != b.Length)
				return false;
			for (int i = 0; i < a.Length; i++)
			{
				if (!object.Equals(a[i], b[i]))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Empties every table without taking the lock.
		/// </summary>
		public void ClearData()
		{
			_dataSet.Clear();
		}

		/// <summary>
		/// Filters only on OwnerGuid, so rows flagged Deleted are returned too; the as cast gives
		/// null if Select's array is not of the typed row type.
		/// </summary>
		public NetworkDataSet.ItemAssociationRow[] GetPrinterInventory(string ownerGuid)
		{
			string selectString = "OwnerGuid = '" + EscapeFilterValue(ownerGuid) + "' ";
			return _dataSet.ItemAssociation.Select(selectString) as NetworkDataSet.ItemAssociationRow[];
		}

		/// <summary>
		/// A soft delete: the row remains as a modification that ApplyInventoryChanges will send.
		/// An unknown guid does nothing.
		/// </summary>
		public void RemoveAssociation(string AssociationGuid)
		{
			NetworkDataSet.ItemAssociationRow row = _dataSet.ItemAssociation.FindByAssociationGuid(AssociationGuid);
			if (row != null)
			{
				row.Deleted = true;
				row.LastUpdatedTicks = DateTime.UtcNow.Ticks;
			}
		}
	
		/// <summary>
		/// Soft-deletes each listed association; guids with no row are skipped.
		/// </summary>
		public void RemoveAssociations(List<string> AssociationGuids)
        {
            foreach (string guid in AssociationGuids)
            {
                NetworkDataSet.ItemAssociationRow row = _dataSet.ItemAssociation.FindByAssociationGuid(guid);
                if (row != null)
                {
                    row.Deleted = true;
				    row.LastUpdatedTicks = DateTime.UtcNow.Ticks;
                }
            }
        }

		/// <summary>
		/// Soft-deletes every association row found for the item.
		/// </summary>
		public void RemoveAssociationsByItemGuid(string itemGuid)
		{
			NetworkDataSet.ItemAssociationRow[] rows = _dataSet.ItemAssociation.FindByItemGuid(itemGuid);
			foreach ( NetworkDataSet.ItemAssociationRow row in rows)
			{
				row.Deleted = true;
				row.LastUpdatedTicks = DateTime.UtcNow.Ticks;
			}
		}

		/// <summary>
		/// Soft-deletes every association row found for the owner.
		/// </summary>
		public void RemoveAssociationsByOwnerGuid(string ownerGuid)
		{
			NetworkDataSet.ItemAssociationRow[] rows = _dataSet.ItemAssociation.FindByOwnerGuid(ownerGuid);
			foreach ( NetworkDataSet.ItemAssociationRow row in rows)
			{
				row.Deleted = true;
				row.LastUpdatedTicks = DateTime.UtcNow.Ticks;
			}
		}

		/// <summary>
		/// Soft-deletes every supplied row; the rows must belong to the live table for the change
		/// to be sent.
		/// </summary>
		public void RemoveAssociations(NetworkDataSet.ItemAssociationRow[] associationRows)
		{
			foreach (NetworkDataSet.ItemAssociationRow row in associationRows)
			{
				row.Deleted = true;
				row.LastUpdatedTicks = DateTime.UtcNow.Ticks;
			}
		}
		
		/// <summary>
		/// Uses FindItemInventoryRows, so only rows not already flagged Deleted are stamped again.
		/// </summary>
		public void RemoveItemInventoryRows(string itemGuid)
		{
			NetworkDataSet.ItemInventoryRow[] rows = FindItemInventoryRows(itemGuid);
			foreach( NetworkDataSet.ItemInventoryRow row in rows)
			{
				row.Deleted = true;
				row.LastUpdatedTicks = DateTime.UtcNow.Ticks;
			}
		}

		/// <summary>
		/// Looks the row up by item and location together; no match does nothing.
		/// </summary>
		public void RemoveItemInventory(string itemGuid, string location)
		{
			NetworkDataSet.ItemInventoryRow row = FindItemInventoryRow(itemGuid, location);
			if ( row != null)
			{
				row.Deleted = true;
				row.LastUpdatedTicks = DateTime.UtcNow.Ticks;
			}
		}

		/// <summary>
		/// A null or empty result counts as not installed.
		/// </summary>
		public bool IsAlreadyInstalled(string ownerGuid, string ItemGuid)
		{
			NetworkDataSet.ItemAssociationRow[] rows = _dataSet.ItemAssociation.FindByOwnerGuidItemGuid(ownerGuid, ItemGuid);
			if ( rows != null && rows.Length > 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Writes the whole data set, every table, with DataSet.WriteXml; ImportFromXML reads a
		/// file into the existing tables.
		/// </summary>
		public void ExportToXML(string fileName)
		{
			_dataSet.WriteXml(fileName);
		}

		public void ImportFromXML(string fileName)
		{
			_dataSet.ReadXml(fileName);
		}

		/// <summary>
		/// Only the definition is flagged; associations and inventory rows for the same item are
		/// left as they are.
		/// </summary>
		public void RemoveItem(string guid)
		{
			NetworkDataSet.ItemDefinitionRow row = _dataSet.ItemDefinition.FindByItemGuid(guid);
			if (row != null)
			{
				row.Deleted = true;
				row.LastUpdatedTicks = DateTime.UtcNow.Ticks;
			}
		}

		#region Xml Import/Export Methods

		/// <summary>
		/// Returns null when the table has no rows at all; otherwise an Inventory root with one
		/// ItemDefinition element per row not flagged Deleted, and one child per non-null column
		/// named by its Caption. The Deleted and LastUpdatedTicks columns are left out. If every
		/// row is flagged Deleted, the result is a root with no children.
		/// </summary>
		public XmlDocument GetXml_ItemDefinitions()
		{
			XmlDocument xmlDoc = null;

			if (_dataSet.ItemDefinition.Rows.Count > 0)
			{
				xmlDoc = new XmlDocument();
				XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
				xmlDoc.AppendChild(xmldecl);

				XmlElement xmlInvRoot = xmlDoc.CreateElement("Inventory");
				xmlDoc.AppendChild(xmlInvRoot);

				foreach (NetworkDataSet.ItemDefinitionRow row in _dataSet.ItemDefinition.Rows)
				{
					if (row.Deleted == false)
					{
						XmlElement xmlItem = xmlDoc.CreateElement("ItemDefinition");
						xmlInvRoot.AppendChild(xmlItem);

						foreach (DataColumn col in _dataSet.ItemDefinition.Columns)
						{
							if ((col.Caption != "Deleted") &&
								(col.Caption != "LastUpdatedTicks") &&
								(row.IsNull(col) == false))
							{
								XmlElement xmlProperty = xmlDoc.CreateElement(col.Caption);
								// Strings are written as they are, doubles and bools with
								// ToString, and every other type is unboxed as int, so any other
								// column must hold Int32 values.
								if (row[col.Caption] is string)
								{
									xmlProperty.InnerText = row[col.Caption] as string;
								}
								else if (row[col.Caption] is double)
								{
									xmlProperty.InnerText = ((double)row[col.Caption]).ToString();
								}
								else if (row[col.Caption] is bool)
								{
									xmlProperty.InnerText = ((bool)row[col.Caption]).ToString();
								}
								else
								{
									xmlProperty.InnerText = ((int)row[col.Caption]).ToString();
								}
								xmlItem.AppendChild(xmlProperty);
							}
						}
					}
				}
			}

			return xmlDoc;
		}

		/// <summary>
		/// Works like GetXml_ItemDefinitions but reads the ItemType table of the copy that
		/// GetItemTypes returns, with an InventoryType root and ItemType elements.
		/// </summary>
		public XmlDocument GetXml_ItemTypes()
		{
			NetworkDataSet typeSet = GetItemTypes();

			XmlDocument xmlDoc = null;

			if (typeSet.ItemType.Rows.Count > 0)
			{
				xmlDoc = new XmlDocument();
				XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
				xmlDoc.AppendChild(xmldecl);

				XmlElement xmlInvRoot = xmlDoc.CreateElement("InventoryType");
				xmlDoc.AppendChild(xmlInvRoot);

				foreach (NetworkDataSet.ItemTypeRow row in typeSet.ItemType.Rows)
				{
					if (row.Deleted == false)
					{
						XmlElement xmlItem = xmlDoc.CreateElement("ItemType");
						xmlInvRoot.AppendChild(xmlItem);

						foreach (DataColumn col in typeSet.ItemType.Columns)
						{
							if ((col.Caption != "Deleted") &&
								(col.Caption != "LastUpdatedTicks") &&
								(row.IsNull(col) == false))
							{
								XmlElement xmlProperty = xmlDoc.CreateElement(col.Caption);
								if (row[col.Caption] is string)
								{
									xmlProperty.InnerText = row[col.Caption] as string;
								}
								else if (row[col.Caption] is double)
								{
									xmlProperty.InnerText = ((double)row[col.Caption]).ToString();
								}
								else if (row[col.Caption] is bool)
								{
									xmlProperty.InnerText = ((bool)row[col.Caption]).ToString();
								}
								else
								{
									xmlProperty.InnerText = ((int)row[col.Caption]).ToString();
								}
								xmlItem.AppendChild(xmlProperty);
							}
						}
					}
				}
			}

			return xmlDoc;
		}

		/// <summary>
		/// Parses every ItemDefinition element anywhere in the document into a new NetworkDataSet,
		/// with each child element's name choosing the column. Only after all parsing is finished
		/// does it merge under the lock and push with ApplyInventoryChanges. The result is the
		/// number of rows parsed, not the number that changed.
		/// </summary>
		public int SetXml_ItemDefinitions(XmlDocument xmlDoc)
		{
			NetworkDataSet resourceSet = new NetworkDataSet();

			NetworkDataSet.ItemDefinitionDataTable resourceTable = resourceSet.ItemDefinition;

			XmlNodeList nodeList = xmlDoc.GetElementsByTagName("ItemDefinition");
			foreach (XmlNode itemNode in nodeList)
			{
				NetworkDataSet.ItemDefinitionRow resourceRow = resourceTable.NewItemDefinitionRow();

				foreach (XmlNode propertyNode in itemNode.ChildNodes)
				{
					// An element name with no matching column leaves rc null and the call throws
					// before anything is merged.
					DataColumn rc = resourceTable.Columns[propertyNode.Name];
					if (rc.DataType == typeof(string))
					{
						resourceRow[propertyNode.Name] = propertyNode.InnerText;
					}
					else if (rc.DataType == typeof(double))
					{
						double val = Convert.ToDouble(propertyNode.InnerText);
						resourceRow[propertyNode.Name] = val;
					}
					else if (rc.DataType == typeof(bool))
					{
						bool val = Convert.ToBoolean(propertyNode.InnerText);
						resourceRow[propertyNode.Name] = val;
					}
					else
					{
						int val = Convert.ToInt32(propertyNode.InnerText);
						resourceRow[propertyNode.Name] = val;
					}
				}

				// Imported rows are always marked not deleted and stamped now, whatever the XML
				// says.
				resourceRow.Deleted = false;
				resourceRow.LastUpdatedTicks = DateTime.UtcNow.Ticks;

				resourceTable.Rows.Add(resourceRow);
			}
			
			lock (inventorySync)
			{
				_dataSet.MergeExternal(resourceSet);
			}

			// Called outside the lock because ApplyInventoryChanges takes the lock itself.
			ApplyInventoryChanges();
			return resourceTable.Rows.Count;
		}

		/// <summary>
		/// Parses ItemType elements the same way, then stores them through SaveItemTypes, which
		/// merges and pushes them; returns the parsed count.
		/// </summary>
		public int SetXml_ItemTypes(XmlDocument xmlDoc)
		{
			NetworkDataSet typeSet = new NetworkDataSet();

			NetworkDataSet.ItemTypeDataTable typeTable = typeSet.ItemType;

			XmlNodeList nodeList = xmlDoc.GetElementsByTagName("ItemType");
			foreach (XmlNode typeNode in nodeList)
			{
				NetworkDataSet.ItemTypeRow typeRow = typeTable.NewItemTypeRow();

				foreach (XmlNode propertyNode in typeNode.ChildNodes)
				{
					DataColumn rc = typeTable.Columns[propertyNode.Name];
					if (rc.DataType == typeof(string))
					{
						typeRow[propertyNode.Name] = propertyNode.InnerText;
					}
					else if (rc.DataType == typeof(double))
					{
						double val = Convert.ToDouble(propertyNode.InnerText);
						typeRow[propertyNode.Name] = val;
					}
					else if (rc.DataType == typeof(bool))
					{
						bool val = Convert.ToBoolean(propertyNode.InnerText);
						typeRow[propertyNode.Name] = val;
					}
					else
					{
						int val = Convert.ToInt32(propertyNode.InnerText);
						typeRow[propertyNode.Name] = val;
					}
				}

				typeRow.Deleted = false;
				typeRow.LastUpdatedTicks = DateTime.UtcNow.Ticks;

				typeTable.Rows.Add(typeRow);
			}

			
			SaveItemTypes(typeSet);

			return typeTable.Rows.Count;
		}

		#endregion

		#region Public Fields & Methods

		public NetworkDataSet.ItemDefinitionDataTable ResourceTable
		{
			get { return _dataSet.ItemDefinition; }
		}

		/// <summary>
		/// Excludes soft-deleted rows; the filter compares the Deleted column with the text
		/// 'false'.
		/// </summary>
		public NetworkDataSet.ItemInventoryRow[] FindItemInventoryRows(string itemGuid)
		{
			string selectString = "ItemGuid = '" + EscapeFilterValue(itemGuid) + "' " + "AND Deleted = 'false'";
			return _dataSet.ItemInventory.Select(selectString) as NetworkDataSet.ItemInventoryRow[];
		}

		public NetworkDataSet.ItemInventoryRow FindItemInventoryRow(string ItemGuid, string location)
		{
			return _dataSet.ItemInventory.FindByItemGuidLocation(ItemGuid, location);
		}

		public NetworkDataSet.ItemAssociationRow[] FindItemAssociationRows(string ownerGuid, string ItemGuid)
		{
			return _dataSet.ItemAssociation.FindByOwnerGuidItemGuid(ownerGuid, ItemGuid);
		}

		public NetworkDataSet.ItemAssociationRow[] FindItemAssociationRows(string ownerGuid)
		{
			return _dataSet.ItemAssociation.FindByOwnerGuid(ownerGuid);
		}
		
		public NetworkDataSet.ItemAssociationRow[] FindItemAssociationRowsByItemDefinition(string itemDefinitionGuid)
		{
			return _dataSet.ItemAssociation.FindByItemGuid(itemDefinitionGuid);
		}

		public NetworkDataSet.ItemAssociationRow[] FindItemAssociationRowsByItemDefinition(string itemDefinitionGuid, bool includeDeletedRows)
		{
			return _dataSet.ItemAssociation.FindByItemGuid(itemDefinitionGuid, includeDeletedRows);
		}

		/// <summary>
		/// Returns the first matching row not flagged Deleted, or null when none matches or the
		/// cast fails.
		/// </summary>
		public NetworkDataSet.ItemAssociationRow FindItemAssociationRow(string associationGuid)
		{
			string selectString = "AssociationGuid = '" + EscapeFilterValue(associationGuid) + "' " + "AND Deleted = 'false'";
			NetworkDataSet.ItemAssociationRow[] rows =
				_dataSet.ItemAssociation.Select(selectString) as NetworkDataSet.ItemAssociationRow[];
			if (rows == null)
				return null;
			if (rows.Length > 0)
				return rows[0];
			return null;
		}

		public NetworkDataSet.ItemDefinitionRow FindItemDefinitionRow(string ItemGuid)
		{
			return _dataSet.ItemDefinition.FindByItemGuid(ItemGuid);
		}

		/// <summary>
		/// Matches on the Type column and returns the first row not flagged Deleted, or null.
		/// </summary>
		public NetworkDataSet.ItemTypeRow FindItemTypeByName(string itemName)
		{
			NetworkDataSet.ItemTypeRow[] rows = 
				_dataSet.ItemType.Select("Deleted = 'false' AND Type = '" + EscapeFilterValue(itemName) + "'") as NetworkDataSet.ItemTypeRow[];
			if ( rows != null && rows.Length > 0 )
			{
				return rows[0];
			}
			return null;
		}
		
		public NetworkDataSet.ItemDefinitionRow[] GetAllItemDefinitionRows()
		{
			string selectString = "Deleted = 'false'";
			return _dataSet.ItemDefinition.Select(selectString) as NetworkDataSet.ItemDefinitionRow[];
		}

		/// <summary>
		/// The row is detached until AddItemDefinitionRow attaches it; "B" formats the new guid in
		/// braces, for example {0f8fad5b-d9cb-469f-a165-70867728950e}.
		/// </summary>
		public NetworkDataSet.ItemDefinitionRow NewResourceRow()
		{
			NetworkDataSet.ItemDefinitionRow row = _dataSet.ItemDefinition.NewItemDefinitionRow();
			row.ItemGuid = Guid.NewGuid().ToString("B");
			row.Deleted = false;

			return row;
		}

		/// <summary>
		/// Unlike the other factories, this one sets no identifier or Deleted value.
		/// </summary>
		public NetworkDataSet.ItemInventoryRow NewItemInventoryRow()
		{
			return _dataSet.ItemInventory.NewItemInventoryRow();
		}

		/// <summary>
		/// Gets a fresh braced guid; Deleted is left unset.
		/// </summary>
		public NetworkDataSet.ItemAssociationRow NewItemAssociationRow()
		{
			NetworkDataSet.ItemAssociationRow row = _dataSet.ItemAssociation.NewItemAssociationRow();
			row.AssociationGuid = Guid.NewGuid().ToString("B");

			return row;
		}
		
		/// <summary>
		/// Stamps the row and attaches it under the lock; it becomes an Added row but is only sent
		/// on the next ApplyInventoryChanges.
		/// </summary>
		public void AddItemDefinitionRow(NetworkDataSet.ItemDefinitionRow row)
		{
			lock (inventorySync)
			{
				row.LastUpdatedTicks = DateTime.UtcNow.Ticks;
				this._dataSet.ItemDefinition.AddItemDefinitionRow(row);
			}
		}

		public void AddItemInventoryRow(NetworkDataSet.ItemInventoryRow row)
		{
			lock (inventorySync)
			{
				row.LastUpdatedTicks = DateTime.UtcNow.Ticks;
				this._dataSet.ItemInventory.AddItemInventoryRow(row);
			}
		}

		public void AddItemAssociationRow(NetworkDataSet.ItemAssociationRow row)
		{
			lock (inventorySync)
			{
				row.LastUpdatedTicks = DateTime.UtcNow.Ticks;
				this._dataSet.ItemAssociation.AddItemAssociationRow(row);
			}
		}
		
		public NetworkDataSet.ItemInventoryRow[] GetAllItemInventoryRows()
		{
			string selectString = "Deleted = 'false'";
			return _dataSet.ItemInventory.Select(selectString) as NetworkDataSet.ItemInventoryRow[];
		}
		
		public bool GetTotalQuantityInInventory(string itemGuid, out int totalQuantity)
		{
			return _dataSet.ItemInventory.GetTotalInventory(itemGuid, out totalQuantity);
		}

		/// <summary>
		/// LoadOption.Upsert matches on the primary key, updates existing rows and adds new ones,
		/// and leaves the changes pending so a later apply sends them.
		/// </summary>
		public void LoadItemInventoryTable(NetworkDataSet.ItemInventoryDataTable table)
		{
			lock (inventorySync)
			{
				foreach (NetworkDataSet.ItemInventoryRow row in table.Rows)
				{
					this._dataSet.ItemInventory.LoadDataRow(row.ItemArray, LoadOption.Upsert);
				}
			}
		}

		/// <summary>
		/// Passing false to LoadDataRow keeps each loaded definition pending, and the apply that
		/// follows sends them.
		/// </summary>
		public void MergeInventoryItems(NetworkDataSet inventoryItems)
		{
			lock (inventorySync)
			{
				foreach (NetworkDataSet.ItemDefinitionRow tempRow in inventoryItems.ItemDefinition.Rows)
				{
					this._dataSet.ItemDefinition.LoadDataRow(tempRow.ItemArray, false);
				}
			}

			ApplyInventoryChanges();
		}

		/// <summary>
		/// The types and locations are reset in a copy and merged back, first types and then
		/// locations, and each save runs its own apply; then the definitions are reset in place
		/// under the lock and applied once more.
		/// </summary>
		public void ResetToDefaults()
		{
			//Get types and items
			NetworkDataSet typeSet = GetItemTypes();

			//Reset types and items
			SettingsManager.ResetInventoryTypesToDefaults(typeSet);
			SettingsManager.ResetInventoryLocationsToDefaults(typeSet);

			//Save types
			SaveItemTypes(typeSet);

			//Save locations
			SaveItemLocations(typeSet);

			//Clean Inventory Definitions
			lock (inventorySync)
			{
				SettingsManager.ResetInventoryDefinitionsToDefaults(_dataSet);
			}
			
			ApplyInventoryChanges();
		}

		/// <summary>
		/// Builds a new set holding only the ItemType and ItemLocation tables; Merge keeps row
		/// states, so pending changes travel with the copy. This read does not take the lock.
		/// </summary>
		public NetworkDataSet GetItemTypes()
		{
			NetworkDataSet typeSet = new NetworkDataSet();

			typeSet.ItemType.Merge(_dataSet.ItemType);
			typeSet.ItemLocation.Merge(_dataSet.ItemLocation);
			
			return typeSet;
		}

		public NetworkDataSet.ItemLocationRow[] GetItemLocations()
		{
			// Rows not flagged Deleted, ordered by DisplayOrder, lowest first.
			return _dataSet.ItemLocation.Select("Deleted = 'false'", "DisplayOrder ASC") as NetworkDataSet.ItemLocationRow[];
		}

		/// <summary>
		/// Merges the caller's rows back by primary key, then pushes whatever is pending.
		/// </summary>
		public void SaveItemTypes(NetworkDataSet itemTypeSet)
		{
			_dataSet.ItemType.Merge(itemTypeSet.ItemType);
			ApplyInventoryChanges();
		}
		
		public void SaveItemLocations(NetworkDataSet itemLocationSet)
		{			
			_dataSet.ItemLocation.Merge(itemLocationSet.ItemLocation);
			ApplyInventoryChanges();
		}

		/// <summary>
		/// Before merging, takes a snapshot of the pending rows. It then merges each non-empty
		/// incoming table and accepts every row that is pending afterwards but was not in the
		/// snapshot. For example, if local row A is edited and the merge adds row B and changes row
		/// C, then B and C are accepted and A stays pending so it still gets sent. Exceptions are
		/// only traced, and tables merged before the failure stay merged.
		/// </summary>
		public void UpdateData(NetworkDataSet updateSet)
		{
			try
			{
				bool updated = false;
				lock (inventorySync)
				{
					Dictionary<DataRow, object[]> pending = GetPendingRows();

					if (updateSet.ItemDefinition.Rows.Count > 0)
					{
						updated = true;
						_dataSet.ItemDefinition.Merge(updateSet.ItemDefinition);
					}

					if (updateSet.ItemAssociation.Rows.Count > 0)
					{
						updated = true;
						_dataSet.ItemAssociation.Merge(updateSet.ItemAssociation);
					}

					if (updateSet.ItemInventory.Rows.Count > 0)
					{
						updated = true;
						_dataSet.ItemInventory.Merge(updateSet.ItemInventory);
					}

					if (updateSet.ItemType.Rows.Count > 0)
					{
						updated = true;
						_dataSet.ItemType.Merge(updateSet.ItemType);
					}

					if (updateSet.ItemLocation.Rows.Count > 0)
					{
						updated = true;
						_dataSet.ItemLocation.Merge(updateSet.ItemLocation);
					}

					// When nothing was merged, no new rows can be pending, so the check is
					// skipped.
					if (updated)
					{
						foreach (DataRow row in GetPendingRows().Keys)
						{
							if (!pending.ContainsKey(row))
								row.AcceptChanges();
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (TraceControl.TraceLevelSwitch.TraceError)
					Trace.TraceError("InventoryManager.UpdateData   Exception message {0}\n", ex.Message);
			}
		}

		/// <summary>
		/// Takes the snapshot and GetChanges together under the lock, then makes the network call
		/// outside it so the lock is not held during I/O. GetChanges returns null when nothing is
		/// pending, and then nothing is sent. On an exception nothing is accepted, so the changes
		/// stay pending for the next call.
		/// </summary>
		public void ApplyInventoryChanges()
		{
			try
			{
				PrintManagerProxy proxy = new PrintManagerProxy(Program.ComputerName);
				Hashtable ht = new Hashtable();
				
				NetworkDataSet updates = null;
				Dictionary<DataRow, object[]> sent = null;

				lock (inventorySync)
				{
					sent = GetPendingRows();
					updates = _dataSet.GetChanges() as NetworkDataSet;
				}

				if (updates != null)
				{
					proxy.UpdateNetworkDataSet(updates, NetworkDataType.ItemDefinition, ht);
					lock (inventorySync)
					{
						foreach (KeyValuePair<DataRow, object[]> entry in sent)
						{
							DataRow row = entry.Key;
							// A deleted row is accepted only if it was already deleted when sent,
							// meaning its snapshot is null. Any other row must still be attached,
							// must have had values when sent and must hold the same values now.
							// For example, if quantity 5 was sent and the user set it to 6 during
							// the call, the row stays Modified.
							if (row.RowState == DataRowState.Deleted ? entry.Value == null
								: (row.RowState != DataRowState.Detached && entry.Value != null && SameValues(entry.Value, row.ItemArray)))
								row.AcceptChanges();
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (TraceControl.TraceLevelSwitch.TraceError)
					Trace.TraceError("Error: Cannot execute UpdateNetworkDataSet().  Exception message: {0}\n", ex.Message);
			}
		}

		/// <summary>
		/// Returns the raw figure from DataManager's data, while the overload below goes through
		/// InventoryUtility.
		/// </summary>
		public double GetAssociatedItemUsed_Unadjusted(NetworkDataSet.ItemAssociationRow associationRow)
		{
			return DataManager.Instance.Data.GetAssociatedItemUsed(associationRow);
		}

		public double GetAssociatedItemUsed(NetworkDataSet.ItemAssociationRow associationRow)
		{
			return InventoryUtility.GetAssociatedItemUsed(DataManager.Instance.Data, associationRow);
		}

		/// <summary>
		/// With the maximum converted to tracking units as max and the usage as used:
		/// PercentageRemaining gives (max - used) / max * 100, so 1000 and 250 give 75.
		/// LifetimeRemaining and LengthRemaining give max - used, 750. Any other value returns used
		/// unchanged. A maximum of 0 makes the percentage NaN or infinity instead of throwing.
		/// </summary>
		public double GetAssociatedItemUsed(NetworkDataSet.ItemAssociationRow associationRow, string displayAs)
		{
			//Max Usage of the consummable item
			double maxRows = InventoryUtility.ConvertToTrackingUnits(associationRow.Tracking, associationRow.UsageLevelMaximum);

			//How much of this widget has the printer been using
			double printerUsage = GetAssociatedItemUsed(associationRow);

			switch (displayAs)
			{
				case "PercentageRemaining":
					{
						printerUsage = ((maxRows - printerUsage) / maxRows) * 100;
					} break;
				case "LifetimeRemaining":
				case "LengthRemaining":
					{
						printerUsage = maxRows - printerUsage;
					} break;
			}

			return printerUsage;
		}

		/// <summary>
		/// Returns progress bar markup only for an association not flagged Deleted that has a
		/// maximum usage level; otherwise, or on any exception such as an unknown guid, it returns
		/// an empty string. Maximum and usage are truncated to int.
		/// </summary>
		public string GenerateUsageTrackingGauge(string associationGuid)
		{
			try
			{
				NetworkDataSet.ItemAssociationRow association = FindItemAssociationRow(associationGuid);
				NetworkDataSet.ItemDefinitionRow resource = FindItemDefinitionRow(association.ItemGuid);
				if (!association.IsUsageLevelMaximumNull())
				{
					//Get the Max Rows
					int maxRows = (int)InventoryUtility.ConvertToTrackingUnits(association.Tracking, 
						association.UsageLevelMaximum);

					//Get the Actual Rows
					int actualRows = (int)GetAssociatedItemUsed(association);

					//Create the text string for the gauge
					string gaugeText = InventoryUtility.GenerateUsageTrackingText(DataManager.Instance.Data,
						association, resource);

					//Get the Gauge Color
					string gaugeColor = Properties.Resources.ProgressBar_Green;
					// Reaching the maximum is always red. Below it, the usage is compared with the
					// red and then the yellow thresholds: with max 1000, yellow 700 and red 900, a
					// usage of 800 is yellow, 950 is red and 500 stays green.
					if (actualRows >= maxRows)
                    {
                        gaugeColor = Properties.Resources.ProgressBar_Red;
                    }
                    else
                    {
                        int usageLevelYellow = (int)InventoryUtility.ConvertToTrackingUnits(association.Tracking, 
                            association.UsageLevelYellow);
                        int usageLevelRed = (int)InventoryUtility.ConvertToTrackingUnits(association.Tracking,
                            association.UsageLevelRed);

                        if (actualRows >= usageLevelRed)
                        {
                            gaugeColor = Properties.Resources.ProgressBar_Red;
                        }
                        else if (actualRows >= usageLevelYellow)
                        {
                            gaugeColor = Properties.Resources.ProgressBar_Yellow;
                        }
                    }

					// For LifetimeUsed and LengthUsed the bar value becomes max minus used: 1000
					// and 250 give 750. Other DisplayAs values pass the usage through.
					switch (resource.DisplayAs)
					{
						case "LifetimeUsed":
						case "LengthUsed":
							{
								actualRows = maxRows - actualRows;
							} break;
					}

					return MarkupUtility.GenerateProgressBar(
						gaugeColor,
						gaugeText,
						actualRows,
						maxRows);
				}
			}
			catch (System.Exception)
			{
			}

			return "";
		}

		/// <summary>
		/// Unlike GenerateUsageTrackingGauge there is no try block, so an unknown guid throws.
		/// </summary>
		public string GenerateUsageTrackingGaugeTextBar(string associationGuid)
		{
			NetworkDataSet.ItemAssociationRow association = FindItemAssociationRow(associationGuid);
			NetworkDataSet.ItemDefinitionRow resource = FindItemDefinitionRow(association.ItemGuid);
			return InventoryUtility.GenerateUsageTrackingText(DataManager.Instance.Data, association, resource);
		}

		/// <summary>
		/// For each tracking-enabled association of the printer, adds a TextBlock label holding the
		/// item description followed by its gauge. The StackPanel wrapper is added only when
		/// something was appended, and with no associations the result is an empty string.
		/// </summary>
		public string GenerateUsageTrackingTooltip(string printerGuid)
		{
			string tooltip = "";

			DataManager.Instance.FindPrinterStatus(printerGuid);

			NetworkDataSet.ItemAssociationRow[] inventory = FindItemAssociationRows(printerGuid);
			if ( inventory != null && inventory.Length > 0 )
			{
				StringBuilder resourceString = new StringBuilder();
				foreach(NetworkDataSet.ItemAssociationRow aRow in inventory)
				{
					if ( aRow.TrackingEnabled )
					{
						NetworkDataSet.ItemDefinitionRow rRow = FindItemDefinitionRow(aRow.ItemGuid);

						resourceString.Append("<TextBlock Margin='2,2,0,0'>");
						resourceString.Append(rRow.Description);
						resourceString.Append(":</TextBlock>");
						resourceString.Append(GenerateUsageTrackingGauge(aRow.AssociationGuid));
					}
				}
				if (resourceString.Length > 0)
				{
					resourceString.Insert(0, "<StackPanel Margin='2,0,2,0' MinWidth='180'>");
					resourceString.Append("</StackPanel>");
				}

				tooltip = resourceString.ToString();
			}

			return tooltip;
		}

		/// <summary>
		/// Returns a full copy taken under the lock, row states included, so callers cannot change
		/// the live tables through it.
		/// </summary>
		public NetworkDataSet DataSet
		{
			get 
			{
				NetworkDataSet returnSet = null;

				lock (inventorySync)
				{
					returnSet = _dataSet.Copy() as NetworkDataSet;
				}

				return returnSet;
			}
		}

		#endregion
	}
}
