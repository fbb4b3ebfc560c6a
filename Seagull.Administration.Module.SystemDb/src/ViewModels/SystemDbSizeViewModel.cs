/*
 * Builds a dialog that reports system database size. Each activation reads a size snapshot from
 * the injected model and arranges it into two trees: table usage with used and reserved bytes, and
 * database files with reserved bytes only. It also exposes the per-table leaf items with reserved
 * space above zero as chart data. RefreshData rebuilds the shared _categories list and raises
 * change notifications so bound views reread it. ShowDialog opens the screen modally through the
 * window manager, and ChartCustomDraw colours each chart point by turning its argument back into a
 * size-item enum value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Caliburn.Micro;
using DevExpress.Xpf.Charts;
using Seagull.Administration.Module.SystemDb.Models;
using Seagull.Administration.Module.SystemDb.ValueConverters;
using Seagull.BtSystem.DataAccess.SqlClient;
using Seagull.Framework.Utility;
using HelpUtility = Seagull.Framework.Utility.HelpUtility;
using Resources = Seagull.Administration.Module.SystemDb.Properties.Resources;

namespace Seagull.Administration.Module.SystemDb.ViewModels
{
	public class SystemDbSizeViewModel : Screen
	{
		private const string _helpFile = @"Help\AdminConsole.chm";
		private ISystemDbSizeModel _model;
		private IWindowManager _windowManager;
		private readonly List<SystemDbSizeCategory> _categories;

		public SystemDbSizeViewModel(ISystemDbSizeModel model, IWindowManager windowManager)
		{
			_model = model;
			_windowManager = windowManager;
			_categories = new List<SystemDbSizeCategory>();
			DisplayName = Resources.SystemDbSizeViewModel_DisplayName;
		}

		protected override void OnActivate()
		{
			RefreshData();
		}

		public void RefreshData()
		{
			this.InitSizeData(_model.DatabaseSizeInfo);
			// The dialog's tree and chart are bound before activation fills the sizes, so they are handed the filled lists.
			NotifyOfPropertyChange(() => Categories);
			NotifyOfPropertyChange(() => ChartData);
		}

		public IEnumerable<SystemDbSizeCategory> Categories
		{
			get
			{
				// ToList builds a new list on each read, so a caller holds a snapshot that the
				// later Clear and Add calls in InitSizeData do not change.
				return _categories.ToList();
			}
		}

		private void InitSizeData(DatabaseSizeInfo databaseSizeInfo)
		{
			// Clearing first makes each refresh replace the two categories instead of appending
			// another pair.
			_categories.Clear();

			SystemDbSizeCategory tableCategory = new SystemDbSizeCategory(SystemDbSizeCategories.SystemDbTables, Resources.SystemDbSizeViewModel_Used, Resources.SystemDbSizeViewModel_Reserved);
			// The used label is null because the file items added below carry only a reserved size
			// and pass null for used.
			SystemDbSizeCategory fileCategory = new SystemDbSizeCategory(SystemDbSizeCategories.SystemDbFiles, null, Resources.SystemDbSizeViewModel_Reserved);
			
			var messagesItem = new SystemDbSizeItem(SystemDbSizeItems.ApplicationMessages,
				databaseSizeInfo.MessagesUsedBytes,
				databaseSizeInfo.MessagesReservedBytes);
			
			var pjTemplateDataItem = new SystemDbSizeItem(SystemDbSizeItems.PrintJobTemplateData, 
				databaseSizeInfo.TemplateDataUsedBytes,
				databaseSizeInfo.TemplateDataReservedBytes);

			var pjDocsItem = new SystemDbSizeItem(SystemDbSizeItems.PrintJobBarTenderDocs,
				databaseSizeInfo.DocumentUsedBytes,
				databaseSizeInfo.DocumentReservedBytes);

			var pjImagesItem = new SystemDbSizeItem(SystemDbSizeItems.PrintJobPrintedItemImages,
				databaseSizeInfo.LabelImageUsedBytes,
				databaseSizeInfo.LabelImageReservedBytes);

			var librarianItem = new SystemDbSizeItem(SystemDbSizeItems.LibrarianData,
				databaseSizeInfo.LibrarianUsedBytes,
				databaseSizeInfo.LibrarianReservedBytes);

			var maestroItem = new SystemDbSizeItem(SystemDbSizeItems.PrinterMaestroData,
				databaseSizeInfo.MaestroUsedBytes,
				databaseSizeInfo.MaestroReservedBytes);

			var globalDataItem = new SystemDbSizeItem(SystemDbSizeItems.GlobalFieldData,
				databaseSizeInfo.GlobalDataUsedBytes,
				databaseSizeInfo.GlobalDataReservedBytes);

			var integrationsItem = new SystemDbSizeItem(SystemDbSizeItems.Integrations,
				databaseSizeInfo.IntegrationsUsedBytes,
				databaseSizeInfo.IntegrationsReservedBytes);

			// Populate table sizes
			tableCategory.Items.Add(messagesItem);
			// The print job node takes its own used and reserved totals from the snapshot rather
			// than summing its three child items, which are nested beneath it.
			var printJobTotal = new SystemDbSizeItem(SystemDbSizeItems.PrintJobTotal,
				databaseSizeInfo.PrintJobUsedBytes,
				databaseSizeInfo.PrintJobReservedBytes);

			printJobTotal.Items.Add(pjTemplateDataItem);
			printJobTotal.Items.Add(pjDocsItem);
			printJobTotal.Items.Add(pjImagesItem);
			tableCategory.Items.Add(printJobTotal);
			tableCategory.Items.Add(librarianItem);
			tableCategory.Items.Add(maestroItem);
			tableCategory.Items.Add(globalDataItem);
			tableCategory.Items.Add(integrationsItem);

			// Populate file sizes
			fileCategory.Items.Add(new SystemDbSizeItem(SystemDbSizeItems.DatabaseFile, null, databaseSizeInfo.DatabaseSizeBytes));
			fileCategory.Items.Add(new SystemDbSizeItem(SystemDbSizeItems.TransactionLog, null, databaseSizeInfo.TransLogSizeBytes));

			_categories.Add(tableCategory);
			_categories.Add(fileCategory);
			
			// The chart list is flat: it keeps the three print job parts but leaves out
			// printJobTotal and both file items, so only leaf table items appear as points.
			List<SystemDbSizeItem> items = new List<SystemDbSizeItem>() 
			{
				messagesItem, 
				pjTemplateDataItem, 
				pjDocsItem, 
				pjImagesItem,
				librarianItem,
				maestroItem,
				globalDataItem,
				integrationsItem
			};
			
			
			// Where is lazy, so the filter runs each time the chart enumerates the data. An item
			// whose Reserved is 0 gets no point.
			this.ChartData = items.Where(item => item.Reserved > 0);
			this.NotifyOfPropertyChange(() => this.ChartData);
		}

		public IEnumerable<SystemDbSizeItem> ChartData
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Shows the dialog.
		/// </summary>
		/// <returns>A value indicating whether the dialog was closed by accepting or cancelling it.</returns>
		[Localizable(false)]
		public bool? ShowDialog()
		{
			var windowSettings = new Dictionary<string, object>();
			// The window manager applies these settings by property name to the created window, so
			// the dialog gets no taskbar button.
			windowSettings.Add("ShowInTaskbar", false);
			return _windowManager.ShowDialog(this, null, windowSettings);
		}

		/// <summary>
		/// Closes the dialog and sets the result to true.
		/// </summary>
		public void CloseDialog()
		{
			// Closing with true makes the ShowDialog call return true.
			this.TryClose(true);
		}

		/// <summary>
		/// Shows the help for this screen.
		/// </summary>
		[Localizable(false)]
		public void Help()
		{
			string helpFile = HelpUtility.GetLocalizedHelpFilePath(_helpFile);
			// The topic name selects a page inside the localized help file, which opens with no
			// parent control.
			System.Windows.Forms.Help.ShowHelp(null, helpFile, "Sys_Database_DBSizeDialog.html");
		}

		public void ChartCustomDraw(CustomDrawSeriesPointEventArgs e)
		{
			SystemDbSizeItems item;
			// Enum.TryParse also accepts numeric strings such as "99", so the IsDefined check
			// below rejects numbers that are not named members. Points that fail either check keep
			// the chart's default colour.
			if (Enum.TryParse(e.SeriesPoint.Argument, out item))
			{
				if (Enum.IsDefined(typeof(SystemDbSizeItems), item))
				{
					var converter = new SystemDbCategoryEnumsToColorConverter();
					e.DrawOptions.Color = (Color)converter.Convert(item, typeof (Color), null, null);
				}
			}
		}
	}
}
