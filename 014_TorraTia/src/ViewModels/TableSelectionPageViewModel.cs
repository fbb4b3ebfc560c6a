using System.Collections.Specialized;
using Caliburn.Micro;
using TorraTia.Components.ViewModels;
using TorraTia.Interfaces;
using TorraTia.Properties;

namespace TorraTia.ViewModels
{
	/// <summary>
	/// The last page of a generated-SQL connection: the tables of the chosen record set, picked from those its
	/// connection lists; the wizard can finish once one is picked.
	/// </summary>
	internal class TableSelectionPageViewModel : DbWizardPageViewModelBase<TableSelectionPageViewModel>
	{
		public TableSelectionPageViewModel(IDatabaseWizardOptions options, ISchemaEngine engine, IEventAggregator eventPublisher)
			: base(options, engine, eventPublisher)
		{
			DisplayName = Resources.SelectTablesText;
		}

		public TableSelectionComponentViewModel TableSelectionComponent { get; private set; }

		protected override void OnActivate()
		{
			base.OnActivate();
			var recordSet = ConnectionOptions.SelectedRecordSet;
			TableSelectionComponent = new TableSelectionComponentViewModel(SchemaEngine, recordSet.Connection);
			TableSelectionComponent.InitializeTables(ConnectionOptions.LoadedTables, recordSet.SelectedTables);
			TableSelectionComponent.InUseItems.CollectionChanged += OnInUseTablesChanged;
			NotifyOfPropertyChange("TableSelectionComponent");
			CanFinish = TableSelectionComponent.InUseItems.Count > 0;
		}

		private void OnInUseTablesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			ConnectionOptions.SelectedRecordSet.SelectedTables = TableSelectionComponent.InUseTables;
			CanFinish = TableSelectionComponent.InUseItems.Count > 0;
		}
	}
}
