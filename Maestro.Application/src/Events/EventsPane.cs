/*
 * Shows a list of events in a report control, newest at the top, with three toolbar buttons that
 * filter by severity and show a count for each severity. Events arrive through UpdateView (rows
 * already in the shared DataManager), AddEvent (one row built from fields) or AddScriptException
 * (rows parsed from XML exception documents). Each path ends in InsertRecord, which adds a record
 * at index 0, sets its visibility from the matching filter, bumps a counter and trims old records
 * through EnforceMaximum. Callers then run Populate to redraw while keeping the scroll position,
 * and UpdateMessageCounts to refresh the button labels. _eventLimitLock guards the limit read from
 * the registry, and _eventSyncObject serializes inserts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using XtremeReportControl;

using Seagull.Framework;
using Seagull.Framework.Utility;
using Seagull.Framework.XML;
using Seagull.Framework.Controls;

using Microsoft.Win32;

using BtSystem.Reprint.Support;


using Maestro.Application.Settings;
using Maestro.Application.Controls;
using Maestro.Application.Drawing;
using Maestro.Application.Properties;


using EventSystem.Configuration;
using Maestro.Library;


namespace Maestro.Application.Events
{
	public
	class EventsPane : UserControl
	{
		#region EventsPane

		public
		EventsPane()
		{
			InitializeComponent();
			// The helper's string type matches the event GUID stored in each record's Tag, which
			// CurrentSelection hands back.
			reportHelper = new ReportControlHelper<string>(eventsReport);
			_eventConfiguration = new EventConfiguration();
			_eventConfiguration.MessagesPath = Identity.Component.MessagePath;

			// Must run after InitializeComponent, because it adds columns to eventsReport and
			// styles toolbar buttons created there.
			InitializeView();
			// If the registry read fails, _eventLimit keeps its field default of 1000.
			getEventLimit();
		}

		#endregion EventsPane

		#region ViewSectionName

		public const string ViewSectionName = "EventsPane";

		#endregion ViewSectionName

		#region UpdateEventLimit

		/// <summary>
		/// Re-reads the limit and trims at once, so lowering it drops the oldest records now rather
		/// than on the next insert. Populate gets 0 because no rows were added above the view.
		/// </summary>
		public void
		UpdateEventLimit()
		{
			getEventLimit();
			EnforceMaximum();
			Populate(0);
			UpdateMessageCounts();
		}


		private void
		getEventLimit()
		{
			try
			{
				// The current limit is passed as the fallback value, so a missing registry entry
				// leaves the limit unchanged.
				using (RegistryKey rkey = RegistryUtility.OpenKeyReadOnly(
					Storage.Registry.RootName, "UserRoot:Settings"))
				{
					lock (_eventLimitLock)
						_eventLimit = RegistryUtility.GetInt(rkey, "Maximum Events", _eventLimit);
				}
			}
			catch (Exception exc)
			{
				Trace.TraceError("EventsPane Constructor    Exception message: {0}\n", exc.Message);
			}
		}

		#endregion UpdateEventLimit

		#region UpdateView

		/// <summary>
		/// Rebuilds the rows and restores the top visible row. When the time column is not sorted
		/// ascending and the user has scrolled down (top &gt; 0), the offset moves the top index
		/// past the rows just inserted above it. For example, top 10 with 3 new events gives 13, so
		/// the same rows stay in view. A view at top 0 stays on the newest row.
		/// </summary>
		private
		void Populate(int topIndexOffset)
		{
			int top = eventsReport.TopRowIndex;
			eventsReport.Populate();
			if (top > 0 && ! columnTime.SortAscending)
				top += topIndexOffset;
			eventsReport.TopRowIndex = top;
		}


		/// <summary>
		/// A null or empty set does nothing. Exceptions are traced and swallowed, so a failure
		/// partway through leaves the records inserted so far without a Populate or count refresh.
		/// </summary>
		public
		void UpdateView(NetworkDataSet updateSet)
		{
			lock (_eventSyncObject)
			{
				try
				{
					if ((updateSet != null) && (updateSet.Events.Rows.Count > 0))
					{
						foreach (NetworkDataSet.EventsRow evt in updateSet.Events.Rows)
						{
							InsertRecord(evt.EventGuid);
						}
						Populate(updateSet.Events.Rows.Count);
						UpdateMessageCounts();
					}
				}
				catch (Exception exc)
				{
					if (TraceControl.TraceLevelSwitch.TraceError)
						Trace.TraceError("EventsPane.UpdateView   Exception message {0}\n", exc.Message);
				}
			}
		}

		#endregion UpdateView

		#region AddEvent

		/// <summary>
		/// Builds the row through DataManager with a UTC timestamp. InsertRecord then finds it
		/// again by GUID. Populate gets 1 because exactly one record was added at the top.
		/// </summary>
		public
		void AddEvent(string severity, string category, string message, string computerName,
			string printerName)
		{
			lock (_eventSyncObject)
			{
				NetworkDataSet.EventsRow evt = _dataManager.CreateEvent();

				evt.Severity = severity;
				evt.Message = message;
				evt.Category = category;
				evt.ComputerName = computerName;
				evt.PrinterName = printerName;
				evt.UtcTimestamp = DateTime.Now.ToUniversalTime();
				evt.AcceptChanges();

				InsertRecord(evt.EventGuid);

				Populate(1);
				UpdateMessageCounts();
			}
		}


		/// <summary>
		/// Each non-empty string is parsed as an XML document, and every Exception element in it
		/// becomes at most one event. Rows are inserted one at a time, and Populate and the count
		/// refresh run once at the end, with the total number added.
		/// </summary>
		public
		void AddScriptException(List<string> exceptions)
		{
			if ((exceptions != null) && (exceptions.Count > 0))
			{
				int count = 0;
				foreach (string exception in exceptions)
				{
					if (exception.Length > 0)
					{
						XmlDocument xml = new SafeXmlDocument();
						xml.LoadXml(exception);
						XmlNodeList list = xml.GetElementsByTagName("Exception");
						if (list.Count > 0)
						{
							foreach (XmlNode node in list)
							{
								// Created from the same document so the cloned children can be
								// appended to it. Its OuterXml becomes the row's ContextData.
								XmlElement context = xml.CreateElement("Event");
								string computerName = "";
								string printerName = "";
								string category = "";
								// An Exception with no Type child is recorded as an Error. The
								// Information icon applies only when no other case matches,
								// through GetIconID.
								string severity = "Error";
								string message = "";
								// Stays -1 when there is no Message child, which skips the
								// per-message tracking check below.
								int messageID = -1;

								for (int ii = 0; ii < node.ChildNodes.Count; ++ii)
								{
									XmlNode subNode = node.ChildNodes[ii];
									string nodeName = subNode.Name;
									// A clone is appended because appending subNode itself would
									// move it out of node.ChildNodes and shift the indices this
									// loop walks.
									XmlNode cloned = subNode.Clone();
									if (nodeName != "Command")
										context.AppendChild(cloned);
									// Computer and Printer read a Name attribute, and Message
									// reads an ID attribute. If such an element lacks its
									// attribute, the exception leaves this method, and events
									// already inserted in this call are not populated.
									if (nodeName == "Computer")
										computerName = subNode.Attributes.GetNamedItem("Name").Value;
									else if (nodeName == "Printer")
										printerName = subNode.Attributes.GetNamedItem("Name").Value;
									else if (nodeName == "Category")
										category = subNode.InnerText;
									else if (nodeName == "Type")
									{
										severity = subNode.InnerText;
									}
									else if (nodeName == "Message")
									{
										message = subNode.InnerText;
										// Int32.Parse throws on an ID that is not an integer.
										messageID = Int32.Parse(subNode.Attributes.GetNamedItem("ID").Value);
									}
								}

								// The message ID check runs first. The category check runs only
								// when that passes. A Printer or Job event missing either name is
								// kept without the DataManager check, and categories other than
								// Printer, Job and Inventory are always kept.
								bool shouldTrack = true;

								if (messageID >= 0)
									shouldTrack = _dataManager.TrackMessage(messageID);

								if (shouldTrack && (category.Length > 0))
								{
									if ((category == "Printer") || (category == "Job"))
									{
										if ((computerName.Length > 0) && (printerName.Length > 0))
											shouldTrack = _dataManager.TrackEvent_PrinterOrJob(computerName, printerName);
									}
									else if (category == "Inventory")
									{
										shouldTrack = _dataManager.TrackEvent_Inventory();
									}
								}

								if (shouldTrack)
								{
									// The lock is taken per event, so other inserts can interleave
									// between events of one call. Unlike AddEvent, these rows also
									// get ContextData and LastUpdatedTicks in local ticks.
									lock (_eventSyncObject)
									{
										NetworkDataSet.EventsRow evt = _dataManager.CreateEvent();
										evt.Severity = severity;
										evt.Message = message;
										evt.Category = category;
										evt.ComputerName = computerName;
										evt.PrinterName = printerName;
										evt.ContextData = context.OuterXml;
										evt.UtcTimestamp = DateTime.Now.ToUniversalTime();
										evt.LastUpdatedTicks = DateTime.Now.Ticks;
										evt.AcceptChanges();
										InsertRecord(evt.EventGuid);
										++count;
									}
								}
							}
						}
					}
				}
				if (count > 0)
				{
					Populate(count);
					UpdateMessageCounts();
				}
			}
		}

		#endregion AddEvent

		#region child methods

		/// <summary>
		/// Any severity other than exactly "Warning" or "Error" maps to Information. The comparison is case
		/// sensitive.
		/// </summary>
		private
		int GetIconID(string severity)
		{
			int iconID;
			if (severity == "Warning")
				iconID = ImageManager.Images.Warning;
			else if (severity == "Error")
				iconID = ImageManager.Images.Error;
			else
				iconID = ImageManager.Images.Information;
			return iconID;
		}


		/// <summary>
		/// A GUID with no row in DataManager is ignored. Inserting at index 0 keeps Records newest
		/// first, which EnforceMaximum relies on when it cuts from the end.
		/// </summary>
		private
		void InsertRecord(string eventGuid)
		{
			NetworkDataSet.EventsRow evt = _dataManager.FindEvent(eventGuid);

			if (evt != null)
			{
				ReportRecord record = eventsReport.Records.Insert(0);
				record.Tag = eventGuid;
				int iconID = GetIconID(evt.Severity);

				// The message item must be added first and carries the icon, because the filters
				// read record[ColumnIndex.Message].Icon. The items after it must follow the ColumnIndex order.
				ReportRecordItem item = record.AddItem(evt.Message);
				item.Icon = iconID;

				// GetIconID returns only these three IDs, so exactly one case runs and exactly one
				// counter rises.
				switch (iconID)
				{
				    case ImageManager.Images.Error:
						record.Visible = filterErrors.Checked;
						++errorCount;
				        break;
				    case ImageManager.Images.Warning:
						record.Visible = filterWarnings.Checked;
						++warningCount;
				        break;
					case ImageManager.Images.Information:
						record.Visible = filterMessages.Checked;
						++messageCount;
						break;
				}

				// Translated through EventConfiguration, whose MessagesPath is set in the
				// constructor. The translated text is both displayed and used in the status line.
				string category = _eventConfiguration.TranslateMessageResource(evt.Category);

				// Stored in UTC and shown in local time.
				record.AddItem(evt.UtcTimestamp.ToLocalTime());
				record.AddItem(category);
				record.AddItem(evt.ComputerName);
				record.AddItem(evt.PrinterName);

				lastMessage = String.Format(Resources.statusMessageFormat, category,
					Maestro.Shared.Formatting.Severity(evt.Severity), evt.Message);
				lastMessageRecord = record;

				// Runs after every insert, so Records never stays above the limit between inserts.
				EnforceMaximum();
			}
		}


		/// <summary>
		/// Repeatedly removes the record at index maximumEvents, which holds the oldest surplus
		/// record. For example, with a limit of 1000 and 1003 records, index 1000 is removed three
		/// times. A limit of 0 clears every record.
		/// </summary>
		private
		void EnforceMaximum()
		{
			int maximumEvents;
			lock (_eventLimitLock)
				maximumEvents = _eventLimit;
			while (eventsReport.Records.Count > maximumEvents)
			{
				string evtGuid = eventsReport.Records[maximumEvents].Tag as string;
				string severity = "";
				try
				{
					// FindEvent returns null for a row already gone from DataManager, and reading
					// Severity then throws. The catch recovers the severity from the record's icon
					// instead.
					severity = _dataManager.FindEvent(evtGuid).Severity;
				}
				catch (NullReferenceException)
				{
					int icon = -1;
					// The first item with an icon is the message item, which InsertRecord gives
					// the severity icon.
					foreach (ReportRecordItem item in eventsReport.Records[maximumEvents])
					{
						if (item.Icon != -1)
						{
							icon = item.Icon;
							break;
						}
					}
					// A record with no recognized icon leaves severity empty and is counted down
					// as Information by the else branch below.
					switch (icon)
					{
					    case ImageManager.Images.Error:
							severity = "Error";
					        break;
					    case ImageManager.Images.Warning:
							severity = "Warning";
					        break;
					    case ImageManager.Images.Information:
							severity = "Information";
					        break;
					}
				}
				eventsReport.Records.RemoveAt(maximumEvents);

				// The data row is dropped only while the table holds more rows than the limit.
				if (_dataManager.GetEventTableCount() > maximumEvents)
					_dataManager.RemoveEventRow(evtGuid);

				// Counters are clamped at zero so a mismatch between records and counts never
				// shows a negative label.
				if (severity == "Warning")
				{
					--warningCount;
					if (warningCount < 0)
						warningCount = 0;
				}
				else if (severity == "Error")
				{
					--errorCount;
					if (errorCount < 0)
						errorCount = 0;
				}
				else
				{
					--messageCount;
					if (messageCount < 0)
						messageCount = 0;
				}
			}
		}


		private
		void UpdateMessageCounts()
		{
			filterErrors.Text = String.Format(Resources.eventFormatErrors, errorCount);
			filterWarnings.Text = String.Format(Resources.eventFormatWarnings, warningCount);
			filterMessages.Text = String.Format(Resources.eventFormatMessages, messageCount);
		}

		#endregion child methods

		#region InitializeView

		/// <summary>
		/// Each column is created with its ColumnIndex item index, which must match the order
		/// InsertRecord adds items. Message and Time cannot be grouped, so the group menu offers
		/// only Category, Computer and Printer. Counters and the last message are reset here.
		/// </summary>
		public
		void InitializeView()
		{
			columnMessage = eventsReport.Columns.Add(ColumnIndex.Message, Resources._Message, 240, true);
			columnTime = eventsReport.Columns.Add(ColumnIndex.Time, Resources._Time, 80, true);
			columnCategory = eventsReport.Columns.Add(ColumnIndex.Category, Resources._Category, 40, true);
			columnComputer = eventsReport.Columns.Add(ColumnIndex.Computer, Resources._Computer, 40, true);
			columnPrinter = eventsReport.Columns.Add(ColumnIndex.Printer, Resources._Printer, 40, true);

			columnMessage.Visible = true;
			columnTime.Visible = true;
			columnCategory.Visible = true;
			columnComputer.Visible = true;
			columnPrinter.Visible = true;
			columnMessage.AllowRemove = false;
			columnMessage.Groupable = false;
			columnTime.Groupable = false;

			eventsReport.MultipleSelection = false;

			reportHelper.AttachContextMenu(eventsMenu);
			reportHelper.InitializeViewMenu(eventsMenu_View);
			reportHelper.InitializeFieldsMenu(eventsMenu_Fields, Resources._EventFields);
			// These are the icon IDs returned by GetIconID: information, warning, error.
			reportHelper.AddIcon(ImageManager.Images.Information);
			reportHelper.AddIcon(ImageManager.Images.Warning);
			reportHelper.AddIcon(ImageManager.Images.Error);

			filterErrors.Image = ImageManager.GetMenuImage(ImageManager.Images.Error);
			filterErrors.ToolTipText = Resources.eventsErrorTooltip;
			filterWarnings.Image = ImageManager.GetMenuImage(ImageManager.Images.Warning);
			filterWarnings.ToolTipText = Resources.eventsWarningTooltip;
			filterMessages.Image = ImageManager.GetMenuImage(ImageManager.Images.Information);
			filterMessages.ToolTipText = Resources.eventsInformationTooltip;

			eventsToolStrip.Renderer = new WhidbeyToolStripRenderer();
			
			lastMessage = "";
			errorCount = 0;
			warningCount = 0;
			messageCount = 0;
		}

		#endregion InitializeView

		#region LoadView/SaveView

		public
		void LoadView(string viewName)
		{
			// Load and save differ only in the first CreateAsXML argument. Settings are applied
			// only when stored properties exist for the view.
			ReportControlGlobalSettings globalSettings = new ReportControlGlobalSettingsClass();
			PropExchange propExchange = globalSettings.CreatePropExchange();
			propExchange.CreateAsXML(true, ViewSectionName);
			if (ViewSettings.LoadViewProperties(viewName, ViewSectionName, propExchange))
				reportHelper.DoPropExchange(propExchange);
		}


		public
		void SaveView(string viewName)
		{
			ReportControlGlobalSettings globalSettings = new ReportControlGlobalSettingsClass();
			PropExchange propExchange = globalSettings.CreatePropExchange();
			propExchange.CreateAsXML(false, ViewSectionName);

			reportHelper.DoPropExchange(propExchange);
			ViewSettings.SaveViewProperties(viewName, ViewSectionName, propExchange);
		}

		#endregion LoadView/SaveView

		#region Pane integration

		public void ShowPaneContextMenu(System.Drawing.Point screenLocation)
		{
			reportHelper.ShowContextMenu(screenLocation);
		}


		/// <summary>
		/// Pushes the single selected event to MainForm only when it differs from the current one.
		/// </summary>
		public
		void OnPaneActivated()
		{
			List<string> selection = CurrentSelection;
			if ((selection.Count == 1) && (MainForm.Information.SelectedEvent != selection[0]))
				MainForm.Information.SelectedEvent = selection[0];
		}


		public
		void OnPaneClosed()
		{
			eventsReport.SelectedRows.DeleteAll();
			MainForm.Information.SelectedEvent = null;
		}

		#endregion Pane integration

		#region Context Menus

		/// <summary>
		/// Clear Events is shown only when there are rows. The grouping check marks a radio item
		/// only for exactly one group column among Category, Computer and Printer. Any other layout
		/// counts as Other and leaves all of them unchecked.
		/// </summary>
		private void eventsMenu_Opening(object sender, CancelEventArgs e)
		{
			bool panelContextMenu = reportHelper.IsPaneContextMenu();
			bool groupContextMenu = reportHelper.IsGroupContextMenu();

			eventsMenu_ClearEvents.Visible = (eventsReport.Rows.Count > 0);
			
			reportHelper.UpdateViewMenu(eventsMenu_View);

			eventsMenu_Fields.Visible      = panelContextMenu;
			eventsMenu_GroupBy.Visible     = panelContextMenu || groupContextMenu;
			eventsMenu_ExpandAllGroups.Available = reportHelper.ExpandAllGroupsAllowed();
			eventsMenu_CollapseAllGroups.Available = reportHelper.CollapseAllGroupsAllowed();

			GroupBy gb = GroupBy.Other;
			if (eventsReport.GroupsOrder.Count == 0)
				gb = GroupBy.None;
			else if ((eventsReport.GroupsOrder.Count == 1))
			{
				int colIndex = eventsReport.GroupsOrder[0].ItemIndex;
				if (colIndex == ColumnIndex.Category)
					gb = GroupBy.Category;
				else if (colIndex == ColumnIndex.Computer)
					gb = GroupBy.Computer;
				else if (colIndex == ColumnIndex.Printer)
					gb = GroupBy.Printer;
			}
			eventsMenu_GroupBy_None.Checked = (gb == GroupBy.None);
			eventsMenu_GroupBy_Category.Checked = (gb == GroupBy.Category);
			eventsMenu_GroupBy_Computer.Checked = (gb == GroupBy.Computer);
			eventsMenu_GroupBy_Printer.Checked = (gb == GroupBy.Printer);
			eventsMenu_GroupBy_UserDefined.Checked = eventsReport.ShowGroupBox;

			MenuUtility.UpdateSubMenuVisibility(eventsMenu);
			MenuUtility.UpdateSeparatorVisibility(eventsMenu);
		}


		private void eventsMenu_GroupBy_None_Click(object sender, EventArgs e)
		{
			reportHelper.GroupBy();
		}

		private void eventsMenu_GroupBy_Category_Click(object sender, EventArgs e)
		{
			reportHelper.GroupBy(ColumnIndex.Category);
		}

		private void eventsMenu_GroupBy_Computer_Click(object sender, EventArgs e)
		{
			reportHelper.GroupBy(ColumnIndex.Computer);
		}

		private void eventsMenu_GroupBy_Printer_Click(object sender, EventArgs e)
		{
			reportHelper.GroupBy(ColumnIndex.Printer);
		}

		private void eventsMenu_GroupBy_UserDefined_Click(object sender, EventArgs e)
		{
			// Toggles from the item's Checked state, which the Opening handler set from
			// ShowGroupBox.
			eventsReport.ShowGroupBox = ! eventsMenu_GroupBy_UserDefined.Checked;
		}

		private void eventsMenuExpandAllGroups_Click(object sender, EventArgs e)
		{
			reportHelper.ExpandAllGroups();
		}

		private void eventsMenuCollapseAllGroups_Click(object sender, EventArgs e)
		{
			reportHelper.CollapseAllGroups();
		}

		#endregion Context Menus
		

		#region Events

		private void eventsReport_SelectionChanged(object sender, EventArgs e)
		{
			List<string> selection = CurrentSelection;
			if (selection.Count == 1)
				MainForm.Information.SelectedEvent = selection[0];
			else
				MainForm.Information.SelectedEvent = null;
		}


		/// <summary>
		/// Counters, the last message, DataManager's events and the main-form selection are cleared
		/// before the records are deleted under the insert lock.
		/// </summary>
		private void eventsMenu_ClearEvents_Click(object sender, EventArgs e)
		{
			errorCount = 0;
			warningCount = 0;
			messageCount = 0;
			lastMessage = "";
			_dataManager.ClearEvents();
			MainForm.Information.SelectedEvent = null;

			lock (_eventSyncObject)
			{
				eventsReport.Records.DeleteAll();
				Populate(0);
			}

			UpdateMessageCounts();
		}


		/// <summary>
		/// Sets all three filters, reapplies visibility to every record and redraws. It then
		/// selects the most recently inserted record if it is still shown, or otherwise the first
		/// row. If selectLastMessage is set but that record has no row, nothing is selected.
		/// </summary>
		public
		void ShowEvents(bool showErrors, bool showWarnings, bool showInformation,
			bool selectLastMessage)
		{
			filterMessages.Checked = showInformation;
			filterWarnings.Checked = showWarnings;
			filterErrors.Checked = showErrors;

			foreach (ReportRecord record in eventsReport.Records)
			{
				// Only Information and Warning are checked explicitly. Every other icon follows the errors
				// filter.
				int icon = record[ColumnIndex.Message].Icon;
				if (icon == ImageManager.Images.Information)
					record.Visible = filterMessages.Checked;
				else if (icon == ImageManager.Images.Warning)
					record.Visible = filterWarnings.Checked;
				else
					record.Visible = filterErrors.Checked;
			}

			Populate(0);

			if (eventsReport.Rows.Count > 0)
			{
				if (selectLastMessage && (lastMessageRecord != null))
				{
					ReportRow row = eventsReport.Rows.FindRow(lastMessageRecord);
					if (row != null)
					{
						row.Selected = true;
						MainForm.Information.SelectedEvent = lastMessageRecord.Tag as string;
					}
				}
				else
				{
					eventsReport.Rows[0].Selected = true;
					MainForm.Information.SelectedEvent = eventsReport.Rows[0].Record.Tag as string;
				}
			}
		}


		/// <summary>
		/// CheckOnClick flips Checked before Click is raised, so this handler sees the new state.
		/// Only records with the matching icon are touched, and the same holds for the other two
		/// filter handlers.
		/// </summary>
		private void filterErrors_Click(object sender, EventArgs e)
		{
			foreach (ReportRecord record in eventsReport.Records)
			{
				int icon = record[ColumnIndex.Message].Icon;
				if (icon == ImageManager.Images.Error)
					record.Visible = filterErrors.Checked;
			}
			Populate(0);
		}


		private void filterWarnings_Click(object sender, EventArgs e)
		{
			foreach (ReportRecord record in eventsReport.Records)
			{
				int icon = record[ColumnIndex.Message].Icon;
				if (icon == ImageManager.Images.Warning)
					record.Visible = filterWarnings.Checked;
			}
			Populate(0);
		}


		private void filterMessages_Click(object sender, EventArgs e)
		{
			foreach (ReportRecord record in eventsReport.Records)
			{
				int icon = record[ColumnIndex.Message].Icon;
				if (icon == ImageManager.Images.Information)
					record.Visible = filterMessages.Checked;
			}
			Populate(0);
		}

		#endregion Events

		#region Dispose

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override
		void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion Dispose

		#region Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EventsPane));
			this.eventsMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.eventsMenu_ClearEvents = new System.Windows.Forms.ToolStripMenuItem();
			this.eventsMenu_Separator1 = new System.Windows.Forms.ToolStripSeparator();
			this.eventsMenu_View = new System.Windows.Forms.ToolStripMenuItem();
			this.eventsMenu_Fields = new System.Windows.Forms.ToolStripMenuItem();
			this.eventsMenu_Separator2 = new System.Windows.Forms.ToolStripSeparator();
			this.eventsMenu_GroupBy = new System.Windows.Forms.ToolStripMenuItem();
			this.eventsMenu_GroupBy_None = new System.Windows.Forms.ToolStripMenuItem();
			this.eventsMenu_GroupBy_Category = new System.Windows.Forms.ToolStripMenuItem();
			this.eventsMenu_GroupBy_Computer = new System.Windows.Forms.ToolStripMenuItem();
			this.eventsMenu_GroupBy_Printer = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.eventsMenu_GroupBy_UserDefined = new System.Windows.Forms.ToolStripMenuItem();
			this.eventsMenu_ExpandAllGroups = new System.Windows.Forms.ToolStripMenuItem();
			this.eventsMenu_CollapseAllGroups = new System.Windows.Forms.ToolStripMenuItem();
			this.eventsReport = new AxXtremeReportControl.AxReportControl();
			this.eventsToolStrip = new System.Windows.Forms.ToolStrip();
			this.filterErrors = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.filterWarnings = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.filterMessages = new System.Windows.Forms.ToolStripButton();
			this.eventsMenu.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.eventsReport)).BeginInit();
			this.eventsToolStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// eventsMenu
			// 
			this.eventsMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.eventsMenu_ClearEvents,
            this.eventsMenu_Separator1,
            this.eventsMenu_View,
            this.eventsMenu_Fields,
            this.eventsMenu_Separator2,
            this.eventsMenu_GroupBy,
            this.eventsMenu_ExpandAllGroups,
            this.eventsMenu_CollapseAllGroups});
			this.eventsMenu.Name = "jobMenu";
			resources.ApplyResources(this.eventsMenu, "eventsMenu");
			this.eventsMenu.Opening += new System.ComponentModel.CancelEventHandler(this.eventsMenu_Opening);
			// 
			// eventsMenu_ClearEvents
			// 
			this.eventsMenu_ClearEvents.Name = "eventsMenu_ClearEvents";
			resources.ApplyResources(this.eventsMenu_ClearEvents, "eventsMenu_ClearEvents");
			this.eventsMenu_ClearEvents.Click += new System.EventHandler(this.eventsMenu_ClearEvents_Click);
			// 
			// eventsMenu_Separator1
			// 
			this.eventsMenu_Separator1.Name = "eventsMenu_Separator1";
			resources.ApplyResources(this.eventsMenu_Separator1, "eventsMenu_Separator1");
			// 
			// eventsMenu_View
			// 
			this.eventsMenu_View.Name = "eventsMenu_View";
			resources.ApplyResources(this.eventsMenu_View, "eventsMenu_View");
			// 
			// eventsMenu_Fields
			// 
			this.eventsMenu_Fields.Name = "eventsMenu_Fields";
			resources.ApplyResources(this.eventsMenu_Fields, "eventsMenu_Fields");
			// 
			// eventsMenu_Separator2
			// 
			this.eventsMenu_Separator2.Name = "eventsMenu_Separator2";
			resources.ApplyResources(this.eventsMenu_Separator2, "eventsMenu_Separator2");
			// 
			// eventsMenu_GroupBy
			// 
			this.eventsMenu_GroupBy.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.eventsMenu_GroupBy_None,
            this.eventsMenu_GroupBy_Category,
            this.eventsMenu_GroupBy_Computer,
            this.eventsMenu_GroupBy_Printer,
            this.toolStripMenuItem1,
            this.eventsMenu_GroupBy_UserDefined});
			this.eventsMenu_GroupBy.Name = "eventsMenu_GroupBy";
			resources.ApplyResources(this.eventsMenu_GroupBy, "eventsMenu_GroupBy");
			// 
			// eventsMenu_GroupBy_None
			// 
			this.eventsMenu_GroupBy_None.Name = "eventsMenu_GroupBy_None";
			resources.ApplyResources(this.eventsMenu_GroupBy_None, "eventsMenu_GroupBy_None");
			this.eventsMenu_GroupBy_None.Click += new System.EventHandler(this.eventsMenu_GroupBy_None_Click);
			// 
			// eventsMenu_GroupBy_Category
			// 
			this.eventsMenu_GroupBy_Category.Name = "eventsMenu_GroupBy_Category";
			resources.ApplyResources(this.eventsMenu_GroupBy_Category, "eventsMenu_GroupBy_Category");
			this.eventsMenu_GroupBy_Category.Click += new System.EventHandler(this.eventsMenu_GroupBy_Category_Click);
			// 
			// eventsMenu_GroupBy_Computer
			// 
			this.eventsMenu_GroupBy_Computer.Name = "eventsMenu_GroupBy_Computer";
			resources.ApplyResources(this.eventsMenu_GroupBy_Computer, "eventsMenu_GroupBy_Computer");
			this.eventsMenu_GroupBy_Computer.Click += new System.EventHandler(this.eventsMenu_GroupBy_Computer_Click);
			// 
			// eventsMenu_GroupBy_Printer
			// 
			this.eventsMenu_GroupBy_Printer.Name = "eventsMenu_GroupBy_Printer";
			resources.ApplyResources(this.eventsMenu_GroupBy_Printer, "eventsMenu_GroupBy_Printer");
			this.eventsMenu_GroupBy_Printer.Click += new System.EventHandler(this.eventsMenu_GroupBy_Printer_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
			// 
			// eventsMenu_GroupBy_UserDefined
			// 
			this.eventsMenu_GroupBy_UserDefined.Name = "eventsMenu_GroupBy_UserDefined";
			resources.ApplyResources(this.eventsMenu_GroupBy_UserDefined, "eventsMenu_GroupBy_UserDefined");
			this.eventsMenu_GroupBy_UserDefined.Click += new System.EventHandler(this.eventsMenu_GroupBy_UserDefined_Click);
			// 
			// eventsMenu_ExpandAllGroups
			// 
			this.eventsMenu_ExpandAllGroups.Name = "eventsMenu_ExpandAllGroups";
			resources.ApplyResources(this.eventsMenu_ExpandAllGroups, "eventsMenu_ExpandAllGroups");
			this.eventsMenu_ExpandAllGroups.Click += new System.EventHandler(this.eventsMenuExpandAllGroups_Click);
			// 
			// eventsMenu_CollapseAllGroups
			// 
			this.eventsMenu_CollapseAllGroups.Name = "eventsMenu_CollapseAllGroups";
			resources.ApplyResources(this.eventsMenu_CollapseAllGroups, "eventsMenu_CollapseAllGroups");
			this.eventsMenu_CollapseAllGroups.Click += new System.EventHandler(this.eventsMenuCollapseAllGroups_Click);
			// 
			// eventsReport
			// 
			resources.ApplyResources(this.eventsReport, "eventsReport");
			this.eventsReport.Name = "eventsReport";
			this.eventsReport.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("eventsReport.OcxState")));
			this.eventsReport.SelectionChanged += new System.EventHandler(this.eventsReport_SelectionChanged);
			// 
			// eventsToolStrip
			// 
			this.eventsToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.eventsToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.filterErrors,
            this.toolStripSeparator1,
            this.filterWarnings,
            this.toolStripSeparator2,
            this.filterMessages});
			resources.ApplyResources(this.eventsToolStrip, "eventsToolStrip");
			this.eventsToolStrip.Name = "eventsToolStrip";
			// 
			// filterErrors
			// 
			this.filterErrors.Checked = true;
			this.filterErrors.CheckOnClick = true;
			this.filterErrors.CheckState = System.Windows.Forms.CheckState.Checked;
			resources.ApplyResources(this.filterErrors, "filterErrors");
			this.filterErrors.Name = "filterErrors";
			this.filterErrors.Click += new System.EventHandler(this.filterErrors_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// 
			// filterWarnings
			// 
			this.filterWarnings.Checked = true;
			this.filterWarnings.CheckOnClick = true;
			this.filterWarnings.CheckState = System.Windows.Forms.CheckState.Checked;
			resources.ApplyResources(this.filterWarnings, "filterWarnings");
			this.filterWarnings.Name = "filterWarnings";
			this.filterWarnings.Click += new System.EventHandler(this.filterWarnings_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
			// 
			// filterMessages
			// 
			this.filterMessages.Checked = true;
			this.filterMessages.CheckOnClick = true;
			this.filterMessages.CheckState = System.Windows.Forms.CheckState.Checked;
			resources.ApplyResources(this.filterMessages, "filterMessages");
			this.filterMessages.Name = "filterMessages";
			this.filterMessages.Click += new System.EventHandler(this.filterMessages_Click);
			// 
			// EventsPane
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.eventsReport);
			this.Controls.Add(this.eventsToolStrip);
			this.Name = "EventsPane";
			this.eventsMenu.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.eventsReport)).EndInit();
			this.eventsToolStrip.ResumeLayout(false);
			this.eventsToolStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private System.ComponentModel.IContainer components;
		private AxXtremeReportControl.AxReportControl eventsReport;
		private System.Windows.Forms.ContextMenuStrip eventsMenu;
		private System.Windows.Forms.ToolStripMenuItem eventsMenu_ClearEvents;
		private System.Windows.Forms.ToolStripSeparator eventsMenu_Separator1;
		private System.Windows.Forms.ToolStripMenuItem eventsMenu_Fields;
		private System.Windows.Forms.ToolStripSeparator eventsMenu_Separator2;
		private System.Windows.Forms.ToolStripMenuItem eventsMenu_GroupBy;
		private System.Windows.Forms.ToolStripMenuItem eventsMenu_GroupBy_None;
		private System.Windows.Forms.ToolStripMenuItem eventsMenu_GroupBy_Category;
		private System.Windows.Forms.ToolStripMenuItem eventsMenu_GroupBy_Printer;
		private System.Windows.Forms.ToolStripMenuItem eventsMenu_GroupBy_Computer;
		private System.Windows.Forms.ToolStripMenuItem eventsMenu_ExpandAllGroups;
		private System.Windows.Forms.ToolStripMenuItem eventsMenu_CollapseAllGroups;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem eventsMenu_GroupBy_UserDefined;
		private System.Windows.Forms.ToolStrip eventsToolStrip;
		private System.Windows.Forms.ToolStripButton filterErrors;
		private System.Windows.Forms.ToolStripButton filterWarnings;
		private System.Windows.Forms.ToolStripButton filterMessages;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem eventsMenu_View;

		private XtremeReportControl.ReportColumn columnMessage;
		private XtremeReportControl.ReportColumn columnTime;
		private XtremeReportControl.ReportColumn columnCategory;
		private XtremeReportControl.ReportColumn columnComputer;
		private XtremeReportControl.ReportColumn columnPrinter;

		private readonly ReportControlHelper<string> reportHelper;

		/// <summary>
		/// The DataManager singleton holds the event rows that records point to by GUID.
		/// </summary>
		private DataManager _dataManager = DataManager.Instance;
		private object _eventLimitLock = new object();
		private object _eventSyncObject = new object();
		/// <summary>
		/// Used until the registry supplies a value, and kept if reading the registry fails.
		/// </summary>
		private int _eventLimit = 1000;
		private int errorCount;
		private int warningCount;
		private int messageCount;
		private string lastMessage;
		/// <summary>
		/// The record inserted most recently, which ShowEvents can select.
		/// </summary>
		private ReportRecord lastMessageRecord;
		private EventConfiguration _eventConfiguration;

		/// <summary>
		/// Item positions shared by the columns, the items InsertRecord adds, the filter icon
		/// lookup and the grouping check.
		/// </summary>
		private static class ColumnIndex
		{
			public const int Message	= 0;
			public const int Time		= 1;
			public const int Category	= 2;
			public const int Computer	= 3;
			public const int Printer	= 4;
		}

		public
		int ErrorCount
		{
			get
			{
				return errorCount;
			}
		}

		public
		int WarningCount
		{
			get
			{
				return warningCount;
			}
		}

		public
		int MessageCount
		{
			get
			{
				return messageCount;
			}
		}

		public
		string LastMessage
		{
			get
			{
				return lastMessage;
			}
		}

		/// <summary>
		/// The GUIDs of the selected rows, taken from the record Tags.
		/// </summary>
		public
		List<string> CurrentSelection
		{
			get
			{
				return reportHelper.Selection;
			}
		}

		/// <summary>
		/// Other covers grouping by several columns or by a column with no menu item.
		/// </summary>
		private enum GroupBy
		{
			None, Category, Computer, Printer, Other
		}
	}
}
