/*
 * Reads a record-picker element from a data entry form's XML, loads its rows from the database
 * described by a nested DatabaseSetup element, and supplies display settings, a computed grid
 * height and a context menu for a DevExpress grid view. The XML constructor stores the query
 * prompt values and then calls ParseProperties, which fills column settings, calls
 * InitializeRecordSet when a DatabaseSetup element exists, and reads the display attributes.
 * InitializeRecordSet runs the query, numbers the rows and adds default column settings for any
 * database column the XML did not list. The visibility flags set from XML are later flipped by
 * HandleContextMenuItemClick, using the command names that OnRecordPickerFillContextMenuItems
 * gives its custom menu items.
 */
using Seagull.IO;
using Seagull.Forms;
using Seagull.BarTender.Print;
using Seagull.Data;
using Seagull.Data.Core;
using System;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
	public class DataEntryRecordPickerControl : DataEntryControl
	{
		/// <summary>
		/// Parsed from the SelectionColumn attribute; None is 0, so it is also the value left on a
		/// fresh object.
		/// </summary>
		public enum SelectionColumns
		{
			None = 0,
			Checkbox,
			Quantity,
		};

		/// <summary>
		/// Parsed from the SelectionMode attribute, which defaults to Single for a dropdown picker
		/// and to Toggle otherwise.
		/// </summary>
		public enum SelectionModes
		{
			Single,
			Extended,
			Toggle,
		};

		/// <summary>
		/// The XML spells Even and Odd as "evenrows" and "oddrows".
		/// </summary>
		public enum RowHighlights
		{
			None,
			Even,
			Odd,
			Both,
		};

		/// <summary>
		/// AlwaysShow and AlwaysHide fix the search control's visibility. The two ByDefault values
		/// only set its starting visibility and add a menu item that toggles it.
		/// </summary>
		public enum SearchControlOptions
		{
			AlwaysShow,
			ShowByDefault,
			HideByDefault,
			AlwaysHide,
		};

		/// <summary>
		/// Follows the same pattern as SearchControlOptions. AlwaysHide also removes the filter
		/// editor item from the context menu.
		/// </summary>
		public enum FilterRowOptions
		{
			AlwaysShow,
			ShowByDefault,
			HideByDefault,
			AlwaysHide,
		};

		/// <summary>
		/// ExportToJson leaves these out. DatabaseConnectionXML is serialized, and
		/// InitializeRecordSet rebuilds both from it.
		/// </summary>
		[JsonIgnore]
		public RecordSet RecordSet { get; set; }
		[JsonIgnore]
		public DataSet DataSet { get; set; }

		/// <summary>
		/// Counts rows across all tables of DataSet and is set by AddRowNumbersToDataSet. For
		/// example, tables with 3 and 2 rows give 5.
		/// </summary>
		public int TotalRecordNumbers { get; set; }

		/// <summary>
		/// Holds the whole DatabaseSetup element as a string, which is passed to the RecordSet
		/// constructor.
		/// </summary>
		public string DatabaseConnectionXML { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public SearchControlOptions SearchControl { get; set; }
		/// <summary>
		/// Holds the current visibility, starting true for AlwaysShow or ShowByDefault. The
		/// Show/HideSearchControl menu commands change it.
		/// </summary>
		public bool ShowSearchControl { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public FilterRowOptions FilterRow { get; set; }
		public bool ShowFilterRow { get; set; }

		public bool ShowGroupByBox { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public RowHighlights RowHighlight { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public SelectionModes SelectionMode { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public SelectionColumns SelectionColumn { get; set; }

		/// <summary>
		/// Set when the form element's name is "dropdownrecordpickercontrol" in any letter case. It
		/// changes the search and selection defaults and makes GetGridViewHeight start from
		/// DropDownHeight.
		/// </summary>
		public bool IsDropdownRecordPickerControl { get; set; }

		/// <summary>
		/// Each key becomes a filter variable named with a leading "?"; a null value is sent as an
		/// empty string.
		/// </summary>
		public Dictionary<string, string> QueryPromptValues { get; set; }

		public bool IsControlEnabled { get; set; }

		/// <summary>
		/// Maps field name to DataEntryRecordPickerColumnProperties in insertion order: columns
		/// listed in the XML come first, then database columns not already present. Entry 0
		/// supplies the default displayed field.
		/// </summary>
		public OrderedDictionary ColumnProperties { get; set; }

		public List<string> UsedFieldNames { get; set; }

		/// <summary>
		/// Only the ShowUsedColumns and ShowAllColumns menu commands set this; it is not read from
		/// XML.
		/// </summary>
		public bool ShowOnlyUsedFields { get; set; }

		public override bool IsInputControl()
		{
			return (true);
		}

		public override string GetInputControlClientID()
		{
			// For example, an ID of "5" gives "RecordPicker_5".
			return ("RecordPicker_" + this.ID.ToString());
		}


		/// <summary>
		/// QueryPromptValues is assigned before ParseProperties because InitializeRecordSet
		/// iterates it whenever DatabaseSetup exists, so a null dictionary throws there.
		/// </summary>
		public DataEntryRecordPickerControl(XArchive documentArchive,
			XElement dataEntryFormElement,
			XElement dataSourceElement,
			DataEntryControl.ReadingOrders defaultReadingOrder,
			string tempFilesPath,
			Dictionary<string, string> queryPromptValues)
			: base(documentArchive, dataEntryFormElement, dataSourceElement, defaultReadingOrder, tempFilesPath, false)
		{
			QueryPromptValues = queryPromptValues;

			this.IsControlEnabled = true;

			ParseProperties();
		}

		/// <summary>
		/// Creates empty collections without parsing. RecordSet, DataSet and DatabaseConnectionXML
		/// stay unset until assigned.
		/// </summary>
		public DataEntryRecordPickerControl()
		{
			ColumnProperties = new OrderedDictionary();
			QueryPromptValues = new Dictionary<string, string>();
			UsedFieldNames = new List<string>();

			this.IsControlEnabled = true;
		}


		/// <summary>
		/// Columns are read before DatabaseSetup so that InitializeRecordSet adds defaults only for
		/// unlisted columns. With no Columns element, the first database column becomes entry 0 and
		/// therefore the displayed field.
		/// </summary>
		protected override void ParseProperties()
		{
			base.ParseProperties();


			// XName.ToString includes a namespace in braces, so the comparison matches only an
			// element with no namespace.
			this.IsDropdownRecordPickerControl = _dataEntryFormElement.Name.ToString().ToLowerInvariant() == "dropdownrecordpickercontrol";


			// Recreated on each call so that a repeated parse does not add the same keys again.
			this.ColumnProperties = new OrderedDictionary();

			XElement columnsElement = _dataEntryFormElement.Element("Columns");
			if (columnsElement != null)
			{
				this.Properties.ResizeColumnsToFit = columnsElement.AttributeAsBool("ResizeColumnsToFit", false);

				DataEntryRecordPickerColumnProperties columnProperties;
				foreach (XElement columnElement in columnsElement.Elements("Column"))
				{
					columnProperties = new DataEntryRecordPickerColumnProperties(columnElement);
					// OrderedDictionary.Add throws on a duplicate key, so two Column elements with
					// the same FieldName make parsing fail.
					this.ColumnProperties.Add(columnProperties.FieldName, columnProperties);
				}
			}
			else
			{
				this.Properties.ResizeColumnsToFit = false;
			}


			XElement databaseSetupElement = _dataEntryFormElement.Element("DatabaseSetup");
			if (databaseSetupElement != null)
			{
				this.DatabaseConnectionXML = databaseSetupElement.ToString();
				InitializeRecordSet();
			}

			// From the column properties, initialize the DropdownRecordPickerFieldName property.
			string displayedFieldName = _dataEntryFormElement.AttributeAsString("DisplayedFieldName", string.Empty);
			// An empty attribute falls back to the first column's field name. With no columns at
			// all, the displayed field stays empty.
			if (String.IsNullOrEmpty(displayedFieldName))
			{
				if ((this.ColumnProperties != null) && (this.ColumnProperties.Count > 0))
				{
					DataEntryRecordPickerColumnProperties columnProperties = this.ColumnProperties[0] as DataEntryRecordPickerColumnProperties;
					displayedFieldName = columnProperties.FieldName;
				}
			}
			this.Properties.DropdownRecordPickerFieldName = displayedFieldName;

			#region Get the XML for all used fields
			{
				// Each Field element's text is one name; a missing UsedFields element leaves the
				// list empty.
				UsedFieldNames = new List<string>();
				XElement usedFieldsElement = _dataEntryFormElement.Element("UsedFields");
				if (usedFieldsElement != null)
				{
					foreach (XElement fieldElement in usedFieldsElement.Elements("Field"))
					{
						UsedFieldNames.Add(fieldElement.Value);
					}
				}
			}
			#endregion

			// Record numbers and column headers are shown unless the attributes turn them off; the
			// other flags default to off.
			this.Properties.ShowRecordNumbers = _dataEntryFormElement.AttributeAsBool("ShowRecordNumbers", true);
			this.Properties.ShowColumnHeaders = _dataEntryFormElement.AttributeAsBool("ShowColumnHeaders", true);
			this.Properties.ShowRecordSelectionInput = _dataEntryFormElement.AttributeAsBool("ShowRecordSelectionInputBox", false);
			this.Properties.IsDefaultRecordPicker = _dataEntryFormElement.AttributeAsBool("IsDefaultRecordPicker", false);


			this.Properties.LockColumnOrder = _dataEntryFormElement.AttributeAsBool("LockColumnOrder", false);
			this.Properties.LockColumnWidths = _dataEntryFormElement.AttributeAsBool("LockColumnWidths", false);
			this.Properties.SortByColumn = _dataEntryFormElement.AttributeAsString("SortByColumn", string.Empty);
			this.Properties.LockSortByColumn = _dataEntryFormElement.AttributeAsBool("SortByColumnLocked", false);
			this.Properties.GroupByColumn = _dataEntryFormElement.AttributeAsString("GroupByColumn", string.Empty);
			this.Properties.LockGroupByColumn = _dataEntryFormElement.AttributeAsBool("GroupByColumnLocked", false);
			// The group-by box starts visible only when a group column is named and not locked.
			// For example, GroupByColumn "Region" with the lock unset gives true.
			this.ShowGroupByBox = !String.IsNullOrEmpty(this.Properties.GroupByColumn) && !this.Properties.LockGroupByColumn;


			// When the attributes are absent, 288 and 192 are used.
			this.Properties.DropDownWidth = _dataEntryFormElement.AttributeAsMeasurement("DropDownWidth", 288);
			this.Properties.DropDownHeight = _dataEntryFormElement.AttributeAsMeasurement("DropDownHeight", 192);

			// A dropdown picker hides the search control unless the XML says otherwise, and that
			// setting also removes its menu toggle.
			var defaultSearchControlValue = (IsDropdownRecordPickerControl ? "AlwaysHide" : "ShowByDefault");
			string searchControl = _dataEntryFormElement.AttributeAsString("SearchControl", defaultSearchControlValue).ToLowerInvariant();
			switch (searchControl)
			{
				case "alwaysshow":
					this.SearchControl = SearchControlOptions.AlwaysShow;
					break;
				case "showbydefault":
					this.SearchControl = SearchControlOptions.ShowByDefault;
					break;
				case "hidebydefault":
					this.SearchControl = SearchControlOptions.HideByDefault;
					break;
				case "alwayshide":
					this.SearchControl = SearchControlOptions.AlwaysHide;
					break;
				// An unknown value is only logged, and SearchControl keeps its previous value. On
				// a first parse that is AlwaysShow, the enum's zero value.
				default:
					Log.Error("Unrecognized find panel option {0}", searchControl);
					break;
			}
			this.ShowSearchControl = (this.SearchControl == SearchControlOptions.AlwaysShow || this.SearchControl == SearchControlOptions.ShowByDefault);


			string filterRow = _dataEntryFormElement.AttributeAsString("FilterRow", "HideByDefault").ToLowerInvariant();
			switch (filterRow)
			{
				case "alwaysshow":
					this.FilterRow = FilterRowOptions.AlwaysShow;
					break;
				case "showbydefault":
					this.FilterRow = FilterRowOptions.ShowByDefault;
					break;
				case "hidebydefault":
					this.FilterRow = FilterRowOptions.HideByDefault;
					break;
				case "alwayshide":
					this.FilterRow = FilterRowOptions.AlwaysHide;
					break;
				default:
					// An unknown value is only logged and leaves FilterRow at its previous value,
					// which is AlwaysShow on a first parse.
					Log.Error("Unrecognized filter row option {0}", filterRow);
					break;
			}
			this.ShowFilterRow = (this.FilterRow == FilterRowOptions.AlwaysShow || this.FilterRow == FilterRowOptions.ShowByDefault);


			string rowHighlight = _dataEntryFormElement.AttributeAsString("RowHighlighting", "None").ToLowerInvariant();
			switch (rowHighlight)
			{
				case "none":
					this.RowHighlight = RowHighlights.None;
					break;
				case "both":
					this.RowHighlight = RowHighlights.Both;
					break;
				case "evenrows":
					this.RowHighlight = RowHighlights.Even;
					break;
				case "oddrows":
					this.RowHighlight = RowHighlights.Odd;
					break;
				default:
					// An unknown value leaves RowHighlight unchanged, which is None on a first
					// parse.
					Log.Error("Unrecognized row highlight value {0}", rowHighlight);
					break;
			}


			var defaultValue = (this.IsDropdownRecordPickerControl ? "Single" : "Toggle");
			string selectionMode = _dataEntryFormElement.AttributeAsString("SelectionMode", defaultValue).ToLowerInvariant();
			switch (selectionMode)
			{
				case "toggle":
					this.SelectionMode = SelectionModes.Toggle;
					break;
				case "single":
					this.SelectionMode = SelectionModes.Single;
					break;
				case "extended":
					this.SelectionMode = SelectionModes.Extended;
					break;

				default:
					// An unknown value leaves SelectionMode unchanged, which is Single, the zero
					// value, on a first parse even for a non-dropdown picker.
					Log.Error("Unrecognized selection mode value {0}", selectionMode);
					break;
			}


			string selectionColumn = _dataEntryFormElement.AttributeAsString("SelectionColumn", "None").ToLowerInvariant();
			switch (selectionColumn)
			{
				case "none":
					this.SelectionColumn = SelectionColumns.None;
					break;
				case "checkbox":
					this.SelectionColumn = SelectionColumns.Checkbox;
					break;
				case "quantity":
					this.SelectionColumn = SelectionColumns.Quantity;
					break;

				default:
					Log.Error("Unrecognized selection column value {0}", selectionColumn);
					break;
			}
		}

		public override string ExportToJson()
		{
			var settings = new JsonSerializerSettings()
			{
				TypeNameHandling = TypeNameHandling.All
			};
			// TypeNameHandling.All writes .NET type names into the JSON for this object and its
			// nested objects.
			return (JsonConvert.SerializeObject(this, settings));
		}

		/// <summary>
		/// Builds filter variables from QueryPromptValues, opens the record set, then copies it
		/// into DataSet and adds row numbers. If the record set reports an error, DataSet and
		/// ColumnProperties are left as they were.
		/// </summary>
		public void InitializeRecordSet()
		{
			RecordSetOptions options = new RecordSetOptions();
			options.FilterVariables = new FilterVariables();

			foreach (var item in this.QueryPromptValues)
			{
				string value = item.Value == null ? string.Empty : item.Value;
				// For example, the key "Customer" with the value null is added as "?Customer" with
				// the value "".
				options.FilterVariables.Add("?" + item.Key, value);
			}

			RecordSet = new RecordSet(this.DatabaseConnectionXML, options);
			if (!RecordSet.HasError)
			{
				DataSet = RecordSet.ToDataSet();
				// This appends the row number column to DataSet only; RecordSet.NumColumns below
				// does not count it, so the column gets no entry in ColumnProperties.
				AddRowNumbersToDataSet(DataSet);

				for (int i = 0; i < RecordSet.NumColumns; i++)
				{
					// The key comes from the column name's ToString, matching the FieldName keys
					// read from the XML; the display name is derived from ColumnName.
					string fieldName = RecordSet.GetColumnName(i).ToString();
					string beautifiedFieldName = BeautifyFieldName(RecordSet.GetColumnName(i).ColumnName);

					if (!ColumnProperties.Contains(fieldName))
					{
						DataEntryRecordPickerColumnProperties columnProperties = new DataEntryRecordPickerColumnProperties();
						columnProperties.FieldName = fieldName;
						columnProperties.DisplayName = beautifiedFieldName;
						ColumnProperties.Add(fieldName, columnProperties);
					}
				}
			}
		}

		/// <summary>
		/// Subtracts a fixed allowance for each visible grid part from the control or dropdown
		/// height. For example, Height 400 with the search control and headers shown gives 400 - 16
		/// - 50 - 26 = 308; results below 100 become 100.
		/// </summary>
		public int GetGridViewHeight()
		{
			int height = this.IsDropdownRecordPickerControl ? (int)this.Properties.DropDownHeight : this.Height;
			height -= 16;
			if (this.ShowSearchControl) height -= 50;
			if (this.ShowGroupByBox) height -= 40;
			if (this.ShowFilterRow) height -= 52;
			if (this.Properties.ShowColumnHeaders) height -= 26;
			if (this.Properties.ShowRecordSelectionInput) height -= 32;

			return (height < 100 ? 100 : height);
		}

		public void OnRecordPickerFillContextMenuItems(object sender, DevExpress.Web.ASPxGridViewContextMenuEventArgs args)
		{
			// Replaces the grid's default items with the set built below.
			args.Items.Clear();

			bool isNormalMenu = args.MenuType == DevExpress.Web.GridViewContextMenuType.Columns;
			bool isFooterMenu = args.MenuType == DevExpress.Web.GridViewContextMenuType.Footer;

			// && binds tighter than ||, so footer menus always get the sort items, and column
			// menus get them only when the sort-by column is not locked.
			if (!this.Properties.LockSortByColumn && isNormalMenu || isFooterMenu)
			{
				var sortAscending = new DevExpress.Web.GridViewContextMenuItem(DevExpress.Web.GridViewContextMenuCommand.SortAscending, "SortAscending") { Text = Seagull.Web.BarTender.Properties.Resources.SortAscending };
				args.Items.Add(new DevExpress.Web.GridViewContextMenuItem[] { sortAscending });

				var sortDescending = new DevExpress.Web.GridViewContextMenuItem(DevExpress.Web.GridViewContextMenuCommand.SortDescending, "SortDescending") { Text = Seagull.Web.BarTender.Properties.Resources.SortDescending };
				args.Items.Add(new DevExpress.Web.GridViewContextMenuItem[] { sortDescending });

				var clearSorting = new DevExpress.Web.GridViewContextMenuItem(DevExpress.Web.GridViewContextMenuCommand.ClearSorting, "ClearSorting") { Text = Seagull.Web.BarTender.Properties.Resources.ClearSorting };
				args.Items.Add(new DevExpress.Web.GridViewContextMenuItem[] { clearSorting });

				// The group and ungroup items appear only inside the sort block and only when
				// grouping is not locked.
				if (!this.Properties.LockGroupByColumn)
				{
					var groupByColumn = new DevExpress.Web.GridViewContextMenuItem(DevExpress.Web.GridViewContextMenuCommand.GroupByColumn, "GroupByColumn") { Text = Seagull.Web.BarTender.Properties.Resources.GroupByThisColumn, BeginGroup = true };
					args.Items.Add(new DevExpress.Web.GridViewContextMenuItem[] { groupByColumn });

					var unGroupColumn = new DevExpress.Web.GridViewContextMenuItem(DevExpress.Web.GridViewContextMenuCommand.UngroupColumn, "UnGroupColumn") { Text = Seagull.Web.BarTender.Properties.Resources.UnGroup, BeginGroup = true };
					args.Items.Add(new DevExpress.Web.GridViewContextMenuItem[] { unGroupColumn });
				}
			}

			if (!this.Properties.LockGroupByColumn)
			{
				{
					// The label reflects the current state: when the box is shown, the item offers
					// to hide it, and the reverse.
					var showGroupBoxItem = ShowGroupByBox
						? new DevExpress.Web.GridViewContextMenuItem(Seagull.Web.BarTender.Properties.Resources.HideGroupByBox, "HideGroupByBox")
						: new DevExpress.Web.GridViewContextMenuItem(Seagull.Web.BarTender.Properties.Resources.ShowGroupByBox, "ShowGroupByBox");
					showGroupBoxItem.Image.Url = "~/Content/Images/group-by-box.png";
					args.Items.Add(new DevExpress.Web.GridViewContextMenuItem[] { showGroupBoxItem });
				}
			}

			{
				// When only used fields are shown, the item offers ShowAllColumns; otherwise it
				// offers ShowUsedColumns.
				var showOnlyUsedFields = ShowOnlyUsedFields
					? new DevExpress.Web.GridViewContextMenuItem(Seagull.Web.BarTender.Properties.Resources.ShowAllColumns, "ShowAllColumns")
					: new DevExpress.Web.GridViewContextMenuItem(Seagull.Web.BarTender.Properties.Resources.ShowUsedColumns, "ShowUsedColumns");
				showOnlyUsedFields.BeginGroup = true;
				args.Items.Add(new DevExpress.Web.GridViewContextMenuItem[] { showOnlyUsedFields });
			}

			// Uses the same precedence as the sort items: a footer menu always gets this item, and
			// a column menu only when the column order is unlocked.
			if (!this.Properties.LockColumnOrder && isNormalMenu || isFooterMenu)
			{
				var removeThisColumn = new DevExpress.Web.GridViewContextMenuItem(DevExpress.Web.GridViewContextMenuCommand.HideColumn, "RemoveThisColumn") { Text = Seagull.Web.BarTender.Properties.Resources.RemoveThisColumn };
				args.Items.Add(new DevExpress.Web.GridViewContextMenuItem[] { removeThisColumn });
			}

			{
				var columnChooser = new DevExpress.Web.GridViewContextMenuItem(Seagull.Web.BarTender.Properties.Resources.ColumnChooser, "ColumnChooser") { Image = { Url = "~/Content/Images/column-chooser.png" } };
				args.Items.Add(new DevExpress.Web.GridViewContextMenuItem[] { columnChooser });
			}

			if (FilterRow != FilterRowOptions.AlwaysHide)
			{
				var filterEditor = new DevExpress.Web.GridViewContextMenuItem(Seagull.Web.BarTender.Properties.Resources.FilterEditor, "FilterEditor") { BeginGroup = true, Image = { Url = "~/Content/Images/filter-editor.png" } };
				args.Items.Add(new DevExpress.Web.GridViewContextMenuItem[] { filterEditor });
			}

			// Only the ByDefault options get a toggle, because AlwaysShow and AlwaysHide fix the
			// visibility.
			if (this.SearchControl == SearchControlOptions.ShowByDefault || this.SearchControl == SearchControlOptions.HideByDefault)
			{
				var showFindPanelItem = this.ShowSearchControl
					? new DevExpress.Web.GridViewContextMenuItem(Seagull.Web.BarTender.Properties.Resources.HideSearchControl, "HideSearchControl")
					: new DevExpress.Web.GridViewContextMenuItem(Seagull.Web.BarTender.Properties.Resources.ShowSearchControl, "ShowSearchControl");
				args.Items.Add(new DevExpress.Web.GridViewContextMenuItem[] { showFindPanelItem });
			}

			if (this.FilterRow == FilterRowOptions.ShowByDefault || this.FilterRow == FilterRowOptions.HideByDefault)
			{
				var showAutoFilterRowItem = this.ShowFilterRow
					? new DevExpress.Web.GridViewContextMenuItem(Seagull.Web.BarTender.Properties.Resources.HideAutoFilterRow, "HideAutoFilterRow")
					: new DevExpress.Web.GridViewContextMenuItem(Seagull.Web.BarTender.Properties.Resources.ShowAutoFilterRow, "ShowAutoFilterRow");
				args.Items.Add(new DevExpress.Web.GridViewContextMenuItem[] { showAutoFilterRowItem });
			}

			// A refresh item is offered only on the default record picker.
			if (this.Properties.IsDefaultRecordPicker)
			{
				var refreshItem = new DevExpress.Web.GridViewContextMenuItem(Seagull.Web.BarTender.Properties.Resources.Refresh, "Refresh") { BeginGroup = true };
				args.Items.Add(new DevExpress.Web.GridViewContextMenuItem[] { refreshItem });
			}
		}

		/// <summary>
		/// Handles only the toggle commands named above by setting the matching flag. Any other
		/// name is logged and changes nothing.
		/// </summary>
		public void HandleContextMenuItemClick(string commandName)
		{
			switch (commandName)
			{
				case "HideGroupByBox":
					this.ShowGroupByBox = false;
					break;
				case "ShowGroupByBox":
					this.ShowGroupByBox = true;
					break;
				case "HideSearchControl":
					this.ShowSearchControl = false;
					break;
				case "ShowSearchControl":
					this.ShowSearchControl = true;
					break;
				case "HideAutoFilterRow":
					this.ShowFilterRow = false;
					break;
				case "ShowAutoFilterRow":
					this.ShowFilterRow = true;
					break;
				case "ShowAllColumns":
					this.ShowOnlyUsedFields = false;
					break;
				case "ShowUsedColumns":
					this.ShowOnlyUsedFields = true;
					break;
				default:
					Log.Error("Unrecognized context menu command name {0}", commandName);
					break;
			}
		}


		/// <summary>
		/// Appends an int column to each table and numbers its rows from 1, restarting for each
		/// table. TotalRecordNumbers accumulates across all tables.
		/// </summary>
		private void AddRowNumbersToDataSet(DataSet dataSet)
		{
			TotalRecordNumbers = 0;
			foreach (DataTable t in dataSet.Tables)
			{
				t.Columns.Add(DataEntryRecordPickerControl.ROW_NUMBER_FIELD_NAME, typeof(int));
				// Accepting the schema change first keeps rows from being marked modified by the
				// column addition.
				t.AcceptChanges();

				int rowCount = 1;
				foreach (DataRow row in t.Rows)
				{
					row.BeginEdit();
					object[] items = row.ItemArray;
					// The new column is the last element because Columns.Add appends it.
					items[items.Length - 1] = rowCount;
					row.ItemArray = items;
					row.EndEdit();
					// Accepting each row keeps the generated numbers from appearing as pending
					// edits.
					row.AcceptChanges();
					++rowCount;

					TotalRecordNumbers++;
				}
			}
		}

		/// <summary>
		/// Turns a raw column name into a display name: underscores become spaces, a lowercase
		/// letter at the start or after a space is capitalized, and a space is inserted where
		/// lowercase meets uppercase. For example, "customer_name" becomes "Customer Name",
		/// "partNumber" becomes "Part Number", and "ID" stays "ID".
		/// </summary>
		private static string BeautifyFieldName(string fieldName)
		{
			List<char> chars = new List<char>();
			for (int i = 0; i < fieldName.Length; i++)
			{
				char c = fieldName[i];
				if (Char.IsLower(c))
				{
					// On the empty list, LastOrDefault returns '\0', which is why the first
					// character is checked with i == 0.
					if (i == 0 || chars.LastOrDefault() == ' ')
					{
						chars.Add(Char.ToUpper(fieldName[i]));
						continue;
					}
				}

				if (c == '_')
				{
					chars.Add(' ');
				}
				else
				{
					if (Char.IsUpper(c) && i > 0 && Char.IsLower(chars.LastOrDefault()))
					{
						chars.Add(' ');
					}

					chars.Add(c);
				}
			}
			return (new string(chars.ToArray()));
		}



		/// <summary>
		/// Names the row number column that AddRowNumbersToDataSet appends to each table.
		/// </summary>
		public const string ROW_NUMBER_FIELD_NAME = "__PRINTPORTAL__ROW_NUMBER__";
		public const string ROW_QUANTITY_FIELD_NAME = "__PRINTPORTAL__QUANTITY__";
	}
}
