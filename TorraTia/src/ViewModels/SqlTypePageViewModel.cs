/*
 * Drives a wizard page where the user picks generated SQL from selected tables or custom SQL text.
 * Forward activation clears the table selection and starts a background chain: list tables, then
 * list columns when exactly one table is selected, then refresh the Next and Finish enables.
 * ValidateTransition loads the tables itself if ConnectionOptions.LoadedTables is still missing
 * when the user moves on. _updateLock guards that list and the record set's selection against
 * UpdateEnables.
 */
namespace TorraTia.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;

    using Caliburn.Micro;
    using Ninject;

    using TorraTia.Components.ViewModels;
    using TorraTia.Interfaces;
    using TorraTia.Model;
    using TorraTia.Properties;
    using TorraTia.Utility;
    using Seagull.Framework.Threading;
    using Seagull.WizardFramework;

    internal class SqlTypePageViewModel : DbWizardPageViewModelBase<SqlTypePageViewModel>, IValidateTransition
    {
        #region fields
        /// <summary>
        /// Taken from ConnectionOptions on forward activation. CustomSqlText and UseCustomSql read
        /// through it, so they throw while it is null.
        /// </summary>
        private RecordSetDescriptor _recordSet;
        private bool _generatedSql;
        private bool _canTestSql;
        /// <summary>
        /// Created on activation, or by ValidateTransition if still null. Each load body checks its
        /// token only once, at the start.
        /// </summary>
        private CancellationTokenSource _cancelSource;
        private object _updateLock = new object();
        #endregion

        #region constructor
        public SqlTypePageViewModel(IDatabaseWizardOptions options, ISchemaEngine engine, IEventAggregator eventPublisher)
            : base(options, engine, eventPublisher)
        {
            this.DisplayName = Resources.SqlTypePage_Title;
        }
        #endregion

        #region properties
        public string CustomSqlText
        {
            get
            {
                return this._recordSet.CustomSql;
            }
            set
            {
                // An unchanged value returns early, so no notification or enable refresh runs.
                if (this._recordSet.CustomSql == value)
                {
                    return;
                }

                this._recordSet.CustomSql = value;
                this.NotifyOfPropertyChange(() => this.CustomSqlText);
                this.UpdateEnables();
            }
        }

        public bool UseCustomSql
        {
            get
            {
                return this._recordSet.UseCustomSql;
            }
            set
            {
                if (this._recordSet.UseCustomSql == value)
                {
                    return;
                }

                this._recordSet.UseCustomSql = value;
                this.NotifyOfPropertyChange(() => this.UseCustomSql);
                this.UpdateEnables();
            }
        }

        public bool UseGeneratedSql
        {
            get
            {
                return this._generatedSql;
            }
            set
            {
                // UpdateEnables runs only when SetProperty reports a change.
                if (this.SetProperty(ref this._generatedSql, value, () => this.UseGeneratedSql))
                {
                    this.UpdateEnables();
                }
            }
        }

        public bool CanTestCustomSQL
        {
            get
            {
                return this._canTestSql;
            }
            set
            {
                this.SetProperty(ref this._canTestSql, value, () => this.CanTestCustomSQL);
            }
        }

        public bool IsTransitionValid { get; private set; }

        [Inject]
        public DataViewerViewModel DataViewer { get; set; }

        public override IWizardPage NextPage
        {
            get
            {
                if (base.NextPage == null)
                {
                    // The table selection page is created the first time the next page is asked
                    // for.
                    this.SetNextPage<TableSelectionPageViewModel>(this);
                }

                return base.NextPage;
            }
        }
        #endregion

        #region methods
        protected override void OnActivate()
        {
            base.OnActivate();
            // Coming back with Back skips the reload and keeps the earlier selection and loaded
            // tables.
            if (this.Controller.Direction != NavigateDirection.Forward)
            {
                return;
            }

            this._recordSet = this.ConnectionOptions.SelectedRecordSet;
            if (this._recordSet != null)
            {
                this._recordSet.SelectedTables.Clear();
            }

            this.ConnectionOptions.LoadedTables = null;
            this._cancelSource = new CancellationTokenSource();
            CancellationToken cancelToken = this._cancelSource.Token;
            Exception error = null;

            // Columns load only after tables. The final enable refresh is given NotOnFaulted and
            // NotOnCanceled, so it is skipped if the chain faulted or was canceled.
            Task loadTablesTask = TaskExtensionMethods.DoNow<bool>(() => this.LoadTablesTaskBody(cancelToken, out error), default(CancellationToken));
            Task loadColumnsTask = TaskExtensionMethods.ThenDo<bool>(loadTablesTask, () => this.LoadColumnsTaskBody(cancelToken, out error), default(CancellationToken));
            TaskExtensionMethods.ThenDo(
                loadColumnsTask,
                () => this.UpdateEnables(),
                default(CancellationToken),
                TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);

            // Generated SQL is the default when there is no record set or custom SQL is not
            // chosen.
            this.UseGeneratedSql = (this._recordSet == null) || !this.UseCustomSql;
            this.UpdateEnables();
        }

        public void TestCustomSQL()
        {
            if (string.IsNullOrWhiteSpace(this.CustomSqlText))
            {
                return;
            }

            DataViewerUtility viewer = new DataViewerUtility(this, this._recordSet.Connection, this.SchemaEngine, this.DataViewer);
            viewer.ShowData(this.CustomSqlText);
        }

        public IEnumerable<IResult> ValidateTransition()
        {
            this.CanMoveNext = false;
            // Custom SQL with non-blank text passes at once without loading any tables.
            if (this.IsCustomSqlReady())
            {
                this.IsTransitionValid = true;
                yield break;
            }

            this.IsTransitionValid = false;
            this.CanMoveNext = false;
            Exception error = null;

            // LoadedTables stays null after a failed listing, so this also retries a load that
            // failed on activation. A busy indicator is shown while the task runs.
            if (this.ConnectionOptions.LoadedTables == null)
            {
                yield return BusyLoader.Show(Resources.LoadingTablesText);

                if (this._cancelSource == null)
                {
                    this._cancelSource = new CancellationTokenSource();
                }

                CancellationToken cancelToken = this._cancelSource.Token;
                Task<bool> loadTask = Task<bool>.Factory.StartNew(() => this.LoadTablesTaskBody(cancelToken, out error));
                yield return new TaskResult(loadTask);

                yield return BusyLoader.Hide();

                // The load task's result decides whether the transition is valid.
                this.IsTransitionValid = loadTask.Result;
            }
            else
            {
                this.IsTransitionValid = true;
            }

            // Next stays disabled for custom SQL even when the page data is valid.
            this.CanMoveNext = this.IsPageDataValid() && !this.UseCustomSql;
            // A message is shown only when the load failed with an exception. A failure without
            // one shows nothing.
            if (!this.IsTransitionValid && (error != null))
            {
                string message = string.Format(Resources.LoadTablesFailedFormat, error.Message);
                this.WizardMessageBox.Initialize(MessageBoxButton.OK, Resources.LoadTablesFailed_Title, message);
                yield return ShowDialog.Of<IWizardMessageBox>();
            }
        }

        private void UpdateEnables()
        {
            lock (this._updateLock)
            {
                if (this.UseGeneratedSql)
                {
                    this.CanMoveNext = true;
                    // Finish needs exactly one selected table whose columns are loaded, which is
                    // the single-table case LoadTablesTaskBody selects by itself.
                    this.CanFinish = (this._recordSet != null) && (this._recordSet.SelectedTables.Count == 1) && (this._recordSet.SelectedTables[0].Columns != null);
                }
                else
                {
                    // On the custom SQL path Next is off, and Finish and Test both follow whether
                    // custom text is entered.
                    this.CanMoveNext = false;
                    this.CanFinish = this.IsCustomSqlReady();
                    this.CanTestCustomSQL = this.CanFinish;
                }
            }
        }

        private bool IsPageDataValid()
        {
            return this.UseGeneratedSql || this.IsCustomSqlReady();
        }

        private bool IsCustomSqlReady()
        {
            return this.UseCustomSql && !string.IsNullOrWhiteSpace(this.CustomSqlText);
        }

        private bool LoadTablesTaskBody(CancellationToken token, out Exception error)
        {
            error = null;
            if (token.IsCancellationRequested)
            {
                return false;
            }

            List<TableDescriptor> tables;
            // The connection comes from ConnectionOptions.SelectedRecordSet rather than
            // _recordSet.
            if (!this.SchemaEngine.ListTables(this.ConnectionOptions.SelectedRecordSet.Connection, out tables, out error))
            {
                return false;
            }

            lock (this._updateLock)
            {
                this.ConnectionOptions.LoadedTables = tables;
                // A database with one table, such as "ORDERS", gets that table marked in use and
                // made the only selection. With zero or several tables the selection stays empty
                // for the next page.
                if ((tables == null) || (tables.Count != 1) || (this._recordSet == null))
                {
                    return true;
                }

                TableDescriptor table = tables[0];
                table.IsInUse = true;
                this._recordSet.SelectedTables.Clear();
                this._recordSet.SelectedTables.Add(table);
            }

            return true;
        }

        private bool LoadColumnsTaskBody(CancellationToken token, out Exception error)
        {
            error = null;
            if (token.IsCancellationRequested)
            {
                return false;
            }

            // Columns are loaded only for a single selected table. Any other case returns true so
            // the chain treats it as success.
            if ((this._recordSet == null) || (this._recordSet.SelectedTables.Count != 1))
            {
                return true;
            }

            return this.SchemaEngine.ListColumns(this._recordSet.Connection, this._recordSet.SelectedTables, out error);
        }
        #endregion
    }
}
