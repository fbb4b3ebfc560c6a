using System.Collections.Generic;
using Caliburn.Micro;
using Seagull.WizardFramework;
using Seagull.Wpf.Mvvm;
using TorraTia.Components.ViewModels;
using TorraTia.Interfaces;
using TorraTia.Model;
using TorraTia.Properties;
using TorraTia.Utility;

namespace TorraTia.ConnectionDialog.Dialogs.ViewModels
{
	/// <summary>
	/// A dialog to pick a record set's tables among those its connection lists; a table's rows can be previewed.
	/// </summary>
	internal class TableSelectionDialogViewModel : ParentedNotifierScreenBase
	{
		public TableSelectionDialogViewModel(IDatabaseConnectionDescriptor connection, ISchemaEngine engine, DataViewerViewModel dataViewer)
		{
			NeedsParenting = true;
			DisplayName = Resources.SelectTablesText;
			TableSelectionComponent = new TableSelectionComponentViewModel(engine, connection);
			TableSelectionComponent.OnViewData += (sender, e) => new DataViewerUtility(this, connection, engine, dataViewer).ShowTablePreview(e.Table, 100);
		}

		public TableSelectionComponentViewModel TableSelectionComponent { get; private set; }

		public List<TableDescriptor> SelectedTables
		{
			get { return TableSelectionComponent.InUseTables; }
		}

		public void InitializeTables(List<TableDescriptor> tables, List<TableDescriptor> inUseTables)
		{
			TableSelectionComponent.InitializeTables(tables, inUseTables);
		}

		/// <summary>
		/// Shows the dialog for parent; true when the user pressed Ok.
		/// </summary>
		public bool ShowDialog(Screen parent)
		{
			Parent = parent;
			return new ShowDialog(this).Show() == true;
		}

		public void Ok()
		{
			TryClose(true);
		}

		public void Cancel()
		{
			TryClose(false);
		}
	}
}
