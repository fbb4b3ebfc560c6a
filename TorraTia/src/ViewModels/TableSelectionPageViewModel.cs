using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Caliburn.Micro;
using Seagull.WizardFramework;
using TorraTia.Components.ViewModels;
using TorraTia.Interfaces;
using TorraTia.Properties;

namespace TorraTia.ViewModels
{
	/// <summary>
	/// The last page of a generated-SQL connection: the tables of the chosen record set, picked from those its
	/// connection lists; the wizard can finish once one is picked, and does when their columns are read.
	/// </summary>
	internal class TableSelectionPageViewModel : DbWizardPageViewModelBase<TableSelectionPageViewModel>, IValidateTransition
	{
		public TableSelectionPageViewModel(IDatabaseWizardOptions options, ISchemaEngine engine, IEventAggregator eventPublisher)
			: base(options, engine, eventPublisher)
		{
			DisplayName = Resources.SelectTablesText;
		}

		public TableSelectionComponentViewModel TableSelectionComponent { get; private set; }

		public bool IsTransitionValid { get; private set; }

		/// <summary>
		/// Reads the columns of the tables picked (the fields of the record set); when that fails, says why.
		/// </summary>
		public IEnumerable<IResult> ValidateTransition()
		{
			var recordSet = ConnectionOptions.SelectedRecordSet;
			BusyIndicator.Message = Resources.LoadingColumnsText;
			BusyIndicator.ShowBusy = true;
			yield return BusyLoader.Show(Resources.LoadingColumnsText);
			Exception error = null;
			Task<bool> load = Task<bool>.Factory.StartNew(() => SchemaEngine.ListColumns(recordSet.Connection, recordSet.SelectedTables, out error));
			yield return new TaskResult(load);
			yield return BusyLoader.Hide();
			BusyIndicator.ShowBusy = false;
			IsTransitionValid = load.Result;
			if (!IsTransitionValid)
			{
				yield return ShowError(Resources.LoadColumnsFailed_Title, string.Format(Resources.LoadColumnsFailedFormat, error == null ? string.Empty : error.Message));
			}
		}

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
