/*
 * A dialog page that shows one record set's connection as a file path, a server or a database
 * name, and lets the user pick a new file, rerun a connection wizard, save the connection under a
 * shared name or stop sharing it. LoadPageValues finds the matching connection item in Options and
 * sets the visibility flags. SavePageValues, which CanClosePage also calls, writes a rename and
 * the file path back. File changes and reconfiguration build a copied connection inside a blank
 * record set and have SchemaEngine compare it with the current set. On a near match the two are
 * merged; otherwise the user is asked whether to go on. If the change goes ahead, a
 * ReplaceExisting message carrying the new set is published.
 */
namespace TorraTia.ConnectionDialog.ViewModels
{
    using Interfaces;
    using Model;
    using System;
    using System.Linq;
    using System.IO;
    using System.ComponentModel.DataAnnotations;
    using TorraTia.ViewModels;
    using TorraTia.Properties;
    using Utility;
    using TorraTia.Utility;
    using Seagull.Framework.Extensions;
    using Seagull.Wpf;
    using Seagull.Wpf.Mvvm.Services;
	using TorraTia.Model;
	using TorraTia.Interfaces;
	using Seagull.Framework.Logging;
	using Seagull.Data.Core;
	using ConnectionDialog.Dialogs.ViewModels;
	using TorraTia.ViewModels;
	using TorraTia.ConnectionDialog.Views;

	class ConnectionPageViewModel : RecordSetPageViewModelBase<ConnectionPageViewModel>
    {
        /// <summary>
        /// One logger shared by all instances, used only to assert on missing message text or a
        /// missing record set or connection.
        /// </summary>
        private static Log _log = new Log();

        #region fields

        /// <summary>
        /// The Options item whose Connection equals RecordSet.Connection, found in LoadPageValues;
        /// when no item matches, LoadPageValues returns before configuring the view.
        /// </summary>
        private IConnectionItem _currentConnection;
        /// <summary>
        /// Starting folder for the open-file dialog; it is passed by ref so the dialog can update
        /// it, and it is kept between ChooseFile calls.
        /// </summary>
        private string _browserPath;
        /// <summary>
        /// Used only to show the busy cursor; null when the attached view is not a
        /// ConnectionPageView.
        /// </summary>
        private ConnectionPageView _pageView;
		/// <summary>
		/// Copied from Options in LoadPageValues; the folder that CreateNamedDatabaseConnection
		/// checks before it offers to save a named connection there.
		/// </summary>
		private string _databaseConnectionsPath;
        /// <summary>
        /// Set by ConfigureConnectionInternal just before it publishes a replacement, so that the
        /// next SavePageValues skips writing this page's values; cleared by that save or by
        /// LoadPageValues.
        /// </summary>
        private bool _replacingRecordSet;

        #endregion

        #region props

        /// <summary>
        /// Has no backing field, so LoadPageValues raises its change notification by hand once the
        /// record set is known.
        /// </summary>
        public string ConnectionTypeName
        {
            get
            {
                if (RecordSet == null)
                    return Resources.UnknownText;

                return DatabaseConfigurationHelper.GetConnectionTypeName(RecordSet.Connection.DbConnectionType);
            }
        }

        private string _connectionName;
        public string ConnectionName
        {
            get { return _connectionName; }

            // Only this class sets the name: from the item's display name on load, or from the
            // name accepted in the named-connection dialog.
            private set
            {
                SetProperty<string>(ref _connectionName, value, () => ConnectionName);
            }
        }

        private string _fileName;
        public string FileName
        {
            get { return _fileName; }

            set
            {
                SetProperty<string>(ref _fileName, value, () => FileName);
            }
        }

        private string _serverName;
        public string ServerName
        {
            get { return _serverName; }

            set
            {
                SetProperty<string>(ref _serverName, value, () => ServerName);
            }
        }

        private string _databaseName;
        public string DatabaseName
        {
            get { return _databaseName; }

            set
            {
                SetProperty<string>(ref _databaseName, value, () => DatabaseName);
            }
        }

		public DbConnectionWizardViewModel Wizard { get; set; }

        private bool _canConfigureConnection;
        public bool CanConfigureConnection
        {
            get { return _canConfigureConnection; }

            set
            {
                SetProperty<bool>(ref _canConfigureConnection, value, () => CanConfigureConnection);
            }
        }

        private bool _showFileEntry;
        public bool ShowFileEntry
        {
            get { return _showFileEntry; }

            set
            {
                SetProperty<bool>(ref _showFileEntry, value, () => ShowFileEntry);
            }
        }

        private bool _sharedConnection;
        public bool SharedConnection
        {
            get { return _sharedConnection; }

            set
            {
                // SetProperty returns true only when the value really changed, so the two
                // dependent properties are refreshed only then.
                if (SetProperty<bool>(ref _sharedConnection, value, () => SharedConnection))
                {
                    NotifyOfPropertyChange(() => SupportsOptionsView);
                    NotifyOfPropertyChange(() => SharedTextDescription);
                }
            }
        }

        /// <summary>
        /// Formats the shared-connection text with the current ConnectionName; it is refreshed when
        /// SharedConnection changes.
        /// </summary>
        public string SharedTextDescription
        {
            get
            {
                return string.Format(Resources.DbConnectionPanel_SharedText, ConnectionName);
            }
        }

        private bool _showServer;
        public bool ShowServer
        {
            get { return _showServer; }

            set
            {
                SetProperty<bool>(ref _showServer, value, () => ShowServer);
            }
        }

        private bool _showDatabase;
        public bool ShowDatabase
        {
            get { return _showDatabase; }

            set
            {
                SetProperty<bool>(ref _showDatabase, value, () => ShowDatabase);
            }
        }

        private bool _canChooseFile;
        public bool CanChooseFile
        {
            get { return _canChooseFile; }

            set
            {
                SetProperty<bool>(ref _canChooseFile, value, () => CanChooseFile);
            }
        }

        /// <summary>
        /// False when there is no record set; otherwise it passes through whether the set supports
        /// the allow-duplicates option.
        /// </summary>
        public bool SupportsOptionsView
        {
            get
            {
                if (RecordSet == null)
                    return false;

                return RecordSet.SupportsAllowDuplicates;
            }
        }

        /// <summary>
        /// Reads and writes go straight to the record set; a write with no record set is dropped,
        /// and this property raises no change notification of its own.
        /// </summary>
        public bool AllowDuplicates
        {
            get
            {
                if (RecordSet == null)
                    return false;

                return RecordSet.AllowDuplicates;
            }

            set
            {
                if (RecordSet != null)
                    RecordSet.AllowDuplicates = value;
            }
        }

        #endregion

        #region methods

        public ConnectionPageViewModel()
        {
            // Tags the page so the dialog can tell it apart from the other record-set pages.
            PageType = RecordSetPageType.Connection;
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            // The view is kept only so the busy cursor can be shown during schema comparisons.
            this._pageView = view as ConnectionPageView;
        }

        /// <summary>
        /// Saves before closing and never blocks the close.
        /// </summary>
        public override bool CanClosePage()
        {
            SavePageValues();

            return true;
        }

        public override void LoadPageValues()
        {
            // Clears any replacement flag left by an earlier publish, so the next save is not
            // skipped by mistake.
            this._replacingRecordSet = false;

            if (RecordSet == null || RecordSet.Connection == null)
                return;

            // find connection item in Options
            _currentConnection = Options.AvailableConnections.FirstOrDefault(item => item.Connection == this.RecordSet.Connection);
            // Without a matching item nothing below runs, and the name, flags and fields keep
            // whatever they held before.
            if (_currentConnection == null)
                return;

            // Emptying a non-blank name first makes the next assignment a real change, even when
            // the display name equals the old one.
            if (!string.IsNullOrWhiteSpace(this.ConnectionName))
                ConnectionName = string.Empty;

            this.ConnectionName = _currentConnection.DisplayName;

            // Setting this also refreshes SupportsOptionsView and SharedTextDescription when the
            // value changes.
            this.SharedConnection = _currentConnection.IsSharedName;

            NotifyOfPropertyChange(() => ConnectionTypeName);

			this._databaseConnectionsPath = Options.DatabaseConnectionsPath;

			// Clears every field and flag first, then shows only the entries that fit this
			// connection type.
			this.ConfigureForConnectionType();

            UpdateEnables();
        }

        public override void SavePageValues()
        {
            // Skips exactly one save after a replacement has been published, so the old page
            // values are not written over the incoming record set.
            if (_replacingRecordSet)
            {
                // do NOT transfer info from this page to the new RecordSet that is replacing the dialog's Set
                _replacingRecordSet = false;
                return;
            }

            // Renames only when the name is non-blank, an item was found and the name differs from
            // the item's display name.
            if (!string.IsNullOrWhiteSpace(this.ConnectionName) && _currentConnection != null && ConnectionName != _currentConnection.DisplayName)
                Options.RenameConnection(_currentConnection, ConnectionName);

            // Copies FileName into the connection's path when the connection is file-based and
            // FileName is non-blank.
            if (_currentConnection != null)
            {
                TransferFileNameToConnection();
            }
        }

        public void ChooseFile()
        {
            //ask user to find the file
            string path;

            // use the directory of the current file name, if it is useful
            if (!string.IsNullOrWhiteSpace(this.FileName))
            {
                // The dialog starts in the current file's folder if it exists, else in that path's
                // root, else in the last folder used; e.g. with "D:\data\in.txt" and no D:\data
                // folder but an existing D:\, it starts at D:\.
                path = Path.GetDirectoryName(this.FileName);
                if (Directory.Exists(path))
                {
                    _browserPath = path;
                }
                else
                {
                    path = Path.GetPathRoot(this.FileName);
                    if (Directory.Exists(path))
                    {
                        _browserPath = path;
                    }
                }
            }

            string newFileName = null;
            // iDoc connections use the iDoc title and filter; all other types use the text-file
            // filter with *.txt as the default pattern.
            if (_currentConnection != null && _currentConnection.DbConnectionType == ConnectionType.iDoc)
                newFileName = DatabaseConfigurationHelper.GetOpenFileName(
                    Resources.OpenIDocFile_Title,
                    string.Empty,
                    Resources.OpenIDocFileFilter,
                    false,
                    ref _browserPath);
            else
                newFileName = DatabaseConfigurationHelper.GetOpenFileName(
                    Resources.OpenTextFile_Title,
                    "*.txt",
                    Resources.OpenTextFileFilter,
                    false,
                    ref _browserPath);

            // Stops when the dialog was cancelled, the file does not exist or the same file was
            // chosen again.
            if (string.IsNullOrWhiteSpace(newFileName) || !File.Exists(newFileName) || this.FileName == newFileName)
                // no file chosen
                return;

            // The new path is not applied directly; it goes through the schema check first.
            AttemptDatabaseFileNameChange(newFileName);
        }

        public void CreateNamedDatabaseConnection()
        {
            // Created up front but used only after the folder checks and the connection check have
            // passed.
            CreateNamedDatabaseConnectionViewModel pageViewModel = new CreateNamedDatabaseConnectionViewModel();

            // The folder for named connections must be non-blank and must exist; otherwise an
            // error is shown and nothing changes.
            if (string.IsNullOrWhiteSpace(this._databaseConnectionsPath))
            {
                this.ShowError(Resources.PathToDatabaseConnectionsEmpty,
                                            Resources.PathToDatabaseConnectionsErrorCaption);
                return;
            }

            if (!Directory.Exists(this._databaseConnectionsPath))
            {
                string msg = string.Format(Resources.PathToDatabaseConnectionsNotFound, this._databaseConnectionsPath);
                this.ShowError(msg, Resources.PathToDatabaseConnectionsErrorCaption);
                return;
            }

            try
            {
                // A blank connection string means there is no usable connection yet, so the wizard
                // runs first to build one before any name is asked for.
                string newConnectionString = _currentConnection.Connection.ConnectionString;
                if (string.IsNullOrWhiteSpace(newConnectionString))
                {
                    // we need to check for a connection!
                    WizardRunMode runMode;
                    // Text-file and iDoc connections edit the full connection, and iDoc also gets
                    // its SAP settings; every other type edits only the basic connection.
                    switch (this.RecordSet.DbConnectionType)
                    {
                        case ConnectionType.TextFile:
                            runMode = WizardRunMode.EditFullConnection;
                            break;
                        case ConnectionType.iDoc:
                            this.ConfigureWizardForSAP();
                            runMode = WizardRunMode.EditFullConnection;
                            break;
                        default :
                            runMode = WizardRunMode.EditBasicConnectionOnly;
                            break;
                    }

                    // The wizard edits a copied connection inside a blank record set of the same
                    // type, so the current record set is untouched until a merge or replacement.
                    RecordSetDescriptor newRecordSet = Options.CreateBlankRecordSet(this.RecordSet.Connection.DbConnectionType);
                    // Change notifications on the current set stay off until the finally block
                    // turns them back on, including on the early returns.
                    this.RecordSet.IsNotifying = false;
                    IDatabaseConnectionDescriptor newConnection = Options.CopyConnection(this.RecordSet.Connection);
                    newRecordSet.Connection = newConnection;
                    newRecordSet.Name = newConnection.DatabaseName;

                    // name will be passed to wizard (via settings) for editing
                    if (!this.Wizard.ShowDialog(runMode, OwnerHandle, newRecordSet))
                        return;

                    // Returns when the data source is unchanged and the new database name equals
                    // the current connection's Name.
                    if (newConnection.DataSource == this.RecordSet.Connection.DataSource && newConnection.DatabaseName == this.RecordSet.Connection.Name)
                        // user did not change anything
                        return;

                    // The busy cursor covers the schema comparison that follows.
                    if (this._pageView != null)
                        BusyCursor.SetBusy(this._pageView);

                    // compare the two recordsets
                    RecordSetComparison comparison = SchemaEngine.CompareRecordSets(this.RecordSet, newRecordSet);

                    // ReSharper disable InconsistentNaming
                    bool required_userIsAllDone = comparison == RecordSetComparison.NearMatch;
                    // ReSharper restore InconsistentNaming
                    if (required_userIsAllDone)
                    {
                        // ok, we replace this one with the data from this new recordset
                        SchemaEngine.MergeRecordSets(this.RecordSet, newRecordSet);
                    }
                    else if (this.ShowComparisonMessage(comparison, runMode, newRecordSet.Connection.DatabaseName))
                    {
                        // want to save it as a new connection... just change name possibly
                        if (runMode == WizardRunMode.EditFullConnection)
                        {
                            // In full-connection mode the user's Yes is enough; the new set is
                            // named after its database name and accepted.
                            newRecordSet.Name = newRecordSet.Connection.DatabaseName;
                            required_userIsAllDone = true;
                        }
                        else
                        {
                            // run the wizard again, as the connection may have changed
                            required_userIsAllDone = Wizard.ShowDialog(WizardRunMode.ReplaceConnection,
                                                                       OwnerHandle, newRecordSet);
                        }
                    }

                    // Stops when there was no near match and the user said No, got an error
                    // message, or cancelled the second wizard run.
                    if (!required_userIsAllDone)
                        return;

                    // Publishes the replacement before the naming dialog opens; without a
                    // publisher the replacement is dropped but naming still goes on.
                    if (EventPublisher != null)
                        // notify close dialog with new record set
                        EventPublisher.Publish((new RecordSetMessage(this, this.RecordSet, RecordSetMessageType.ReplaceExisting) { ReplacementRecordSet = newRecordSet }));
                }

                // have viewmodel ask user for a filename, and check text
                String filenameOnly = this.ConnectionName;  // pre-fill with current name, if any
                // The dialog gets the connections folder, the prefilled name, the connection
                // string and the type; it returns whether the user accepted, with the name updated
                // through the ref argument.
                bool userAccepted = pageViewModel.ShowDialog(this, this._databaseConnectionsPath, ref filenameOnly, newConnectionString,
                    this._currentConnection.DbConnectionType);

                // update the UI to match new name
                if (!userAccepted)
                    return;

                // The accepted name is applied to the page, the record set's connection, the
                // Options item and the record set itself.
                this.ConnectionName = filenameOnly;
                this.RecordSet.Connection.Name = filenameOnly;  // change it here, so upcoming actions can use it w/o change tracking problems
                _currentConnection.AssignedName = filenameOnly;
                Options.RenameRecordSet(this.RecordSet, filenameOnly);
                // Marks the connection as shared, which also refreshes the shared text and the
                // options view.
                this.SharedConnection = true;
            }
            finally
            {
                // Runs on every exit path, even when the guard above returned before notifications
                // were turned off.
                this.RecordSet.IsNotifying = true;
            }
        }

        /// <summary>
        /// The bool returned by ConfigureConnectionInternal is dropped.
        /// </summary>
        public void ConfigureNamedDatabaseConnection()
        {
            this.ConfigureConnectionInternal();
        }

        public void StopUsingDatabaseConnection()
        {
            // Ask if it should be saved with a different name?
            var result = this.NotificationService.Notify(Resources.StopUsingAreYouSure,
                                   Resources.StopUsingNamedDatabaseConnection,
                                    NotificationResultOption.YesNo,
                                    NotificationImage.Question);

            // just going to ignore a NOT result
            if (result != NotificationResult.Yes)
                return;

            // create a temp DataSource & DatabaseName for this recordset
            string newName = "@" + ConnectionName;

            // The item is looked up by its current name and renamed with an "@" prefix, e.g.
            // "Sales" becomes "@Sales".
            IConnectionItem item = Options.GetConnectionFromName(ConnectionName);

            // do a real rename to update item properties
            var renameResult = Options.RenameConnection(item, newName);
            
            // get an unused name
            if (renameResult != true)
            {
                // If the prefixed name was refused, a numbered name is used instead, e.g.
                // "@Connection7" when NextConnectionId returns 7.
                newName = "@Connection" + Options.NextConnectionId(true);
                // ReSharper disable once RedundantAssignment
                renameResult = Options.RenameConnection(item, newName);
            }

            // do not currently check the result
            this.RecordSet.Connection.Name = newName;
            // The page's own item gets the same name so the page and Options stay in step.
            this._currentConnection.AssignedName = newName;
            // The record set takes its database name, since it no longer shares a named
            // connection.
            Options.RenameRecordSet(this.RecordSet, this.RecordSet.Connection.DatabaseName);
            // Turning sharing off also refreshes the shared text and the options view.
            this.SharedConnection = false;

            // reset view to show brand new connection
            ConfigureForConnectionType();
        }

        /// <summary>
        /// Same path as ConfigureNamedDatabaseConnection; the bool result is dropped.
        /// </summary>
        public void ConfigureConnection()
        {
            this.ConfigureConnectionInternal();
        }

        #region private methods

        /// <summary>
        /// A blank name fails, and so does a display name already held by a different item; the
        /// outcome is always passed to the parent through UpdateParentValidation before it is
        /// returned.
        /// </summary>
        private ValidationResult ValidateConnectionName()
        {
            // ReSharper disable once InconsistentNaming
            ValidationResult result = ValidationResult.Success;

            if (string.IsNullOrWhiteSpace(ConnectionName))
                result = new ValidationResult(Resources.ConnectionMustBeNamed);
            else
            {
                IConnectionItem item = Options.GetConnectionFromDisplayName(ConnectionName);

                if (item != null && item != this._currentConnection)
                    // found it in use already for another connection
                    result = new ValidationResult(string.Format(Resources.ConnectionInUse, ConnectionName));
            }

            // ReSharper disable once InconsistentNaming
            UpdateParentValidation(result == ValidationResult.Success);

            return result;
        }

        /// <summary>
        /// Needs _currentConnection to be set; LoadPageValues returns before this call when no item
        /// was found.
        /// </summary>
        private void ConfigureForConnectionType()
        {
            ClearConfiguration();

            // we need to know if the connection points to a file
            IFileBasedConnectionDescriptor fileConnectionDescriptor = this.RecordSet.Connection as IFileBasedConnectionDescriptor;
            // FileName is filled for every file-based connection, even where the switch below
            // leaves the file entry hidden.
            if (fileConnectionDescriptor != null)
                FileName = fileConnectionDescriptor.PathName;

            // Text and iDoc show the file entry; SqlServer, Oracle and ODBC show the server only;
            // SqlServerCE shows server and database; every other type shows the database only.
            switch (this._currentConnection.DbConnectionType)
            {
                case ConnectionType.TextFile:
                case ConnectionType.iDoc:
                    ShowFileEntry = true;
                    break;
                case ConnectionType.SqlServer:
                case ConnectionType.Oracle:
                case ConnectionType.ODBC:
                    this.ShowServer = true;
                    ServerName = this.RecordSet.Connection.DataSource;
                    break;
                case ConnectionType.SqlServerCE:
                    this.ShowServer = true;
                    ServerName = this.RecordSet.Connection.DataSource;
                    this.ShowDatabase = true;
                    DatabaseName = this.RecordSet.Connection.DatabaseName;
                    break;
                default:    // all others
                    this.ShowDatabase = true;
                    DatabaseName = this.RecordSet.Connection.DatabaseName;
                    break;
            }
        }

        /// <summary>
        /// Resets all visibility flags and values so nothing is left over from a different
        /// connection type.
        /// </summary>
        private void ClearConfiguration()
        {
            this.ShowFileEntry = false;
            FileName = null;
            this.ShowServer = false;
            this.ShowDatabase = false;
            ServerName = null;
            DatabaseName = null;
        }

        private void UpdateEnables()
        {
            // With no current connection both enables keep their previous values.
            if (_currentConnection == null)
                return;

            CanConfigureConnection = true;
            // File choosing is enabled exactly when configuring is.
            CanChooseFile = CanConfigureConnection;
        }

        private void TransferFileNameToConnection()
        {
            // Writes to the item's connection, which LoadPageValues matched to
            // RecordSet.Connection.
            IFileBasedConnectionDescriptor fileConnection = this._currentConnection.Connection as IFileBasedConnectionDescriptor;

            // only change if valid
            if (fileConnection != null && !string.IsNullOrWhiteSpace(this.FileName))
            {
                // A blank FileName never clears an existing path.
                fileConnection.PathName = this.FileName;
            }
        }

        private void AttemptDatabaseFileNameChange(string newFileName)
        {
            // Record sets that do not support a file rename ignore the chosen file without any
            // message.
            if (!RecordSet.SupportsFileRename)
            {
                return;
            }

            // file types to find
            // *.txt / IIisDelimFileConnection - test for schema match at new location
            // iDoc / ISAPIDocFileConnection - test for schema match at new location?
            // all others---UNEXPECTED!!!

            // make a clone of the original connection
            IDatabaseConnectionDescriptor newConnection = Options.CopyConnection(RecordSet.Connection);

            // The new path goes only on the copy; the current connection changes only through a
            // later merge or replacement.
            IFileBasedConnectionDescriptor fileConnection = newConnection as IFileBasedConnectionDescriptor;
            if (fileConnection == null)
                // this should never be possible
                return;

            fileConnection.PathName = newFileName;

            // Starts at Unknown, which ShowComparisonMessage turns into false with no message.
            RecordSetComparison comparison = RecordSetComparison.Unknown;

            // create an empty recordset for this new connection and ask for a schema
            RecordSetDescriptor newRecordSet = Options.CreateBlankRecordSet(newConnection.DbConnectionType);
            newRecordSet.Connection = newConnection;
            // The new set is named after the copied connection's database name.
            newRecordSet.Name = newConnection.DatabaseName;

            if (_pageView != null)
                BusyCursor.SetBusy(_pageView);

            // SchemaEngine reads the schema at the new path and compares it with the current set.
            comparison = SchemaEngine.CompareRecordSets(RecordSet, newRecordSet);

            bool runWizard = false;
            bool userIsAllDone = false;
            // A near match merges the new schema into the current set at once and needs no wizard.
            if (comparison == RecordSetComparison.NearMatch)
            {
                // ok, we replace this one with the data from this new file
                SchemaEngine.MergeRecordSets(RecordSet, newRecordSet);
                userIsAllDone = true;
            }
            else
            {
                // True only if the user answers Yes to a mismatch or not-found question; error
                // outcomes return false.
                runWizard = this.ShowComparisonMessage(comparison, WizardRunMode.EditBasicConnectionOnly, newFileName);
            }

            // Neither merged nor confirmed, so the choice is dropped and FileName stays as it was.
            if (!runWizard && !userIsAllDone)
                // the user has decided that this is not worth pursuing
                return;

            if (runWizard)
            {
                // If the original had no connection, the schema is compared again after the wizard
                // and merged on a near match. For example: NoOriginalConnection, then Yes, then
                // the wizard is confirmed, the second comparison gives NearMatch, and the sets are
                // merged and published.
                if (this.Wizard.ShowDialog(WizardRunMode.ReplaceConnection, this.OwnerHandle, newRecordSet))
                {
                    userIsAllDone = true;

                    // ReSharper disable once InconsistentNaming
                    if (comparison == RecordSetComparison.NoOriginalConnection)
                        // database columns may have changed
                        comparison = SchemaEngine.CompareRecordSets(RecordSet, newRecordSet);

                    // Other outcomes still count as done; the new set replaces the old one
                    // unmerged through the message below.
                    if (comparison == RecordSetComparison.NearMatch)
                    {
                        SchemaEngine.MergeRecordSets(RecordSet, newRecordSet);
                    }
                }
            }

            // Reached without being done only when the wizard was cancelled.
            if (!userIsAllDone)
                // the user has decided that this is not worth pursuing
                return;

            if (newFileName != this.FileName)
            {
                // do it before replacing to avoid null change path
                this.FileName = newFileName;
            }

            // The replacement is published even after a merge, so listeners always get the new set
            // for the new file.
            if (EventPublisher != null)
                // notify close dialog with new record set
                EventPublisher.Publish(
                    (new RecordSetMessage(this, this.RecordSet, RecordSetMessageType.ReplaceExisting)
                    { ReplacementRecordSet = (newRecordSet) }));
        }

        /// <summary>
        /// Returns true only for a Yes to a mismatch or not-found question; the two connection
        /// errors show a warning and return false, and BadParameter, Unknown and any unlisted value
        /// return false silently.
        /// </summary>
        private bool ShowComparisonMessage(RecordSetComparison comparison, WizardRunMode runMode, string newDatabaseName)
        {
            bool userIsAllDone = false;

            switch (comparison)
            {
                case RecordSetComparison.DatabaseFormatMismatch:
                case RecordSetComparison.SchemaMismatch:
                    string msg = null;
                    string caption = null;

                    // ask if the user wants to run the wizard
                    if (runMode == WizardRunMode.EditFullConnection)
                    {
                        msg = string.Format(Resources.ReplaceConnectionReasonMismatch,
                                                        newDatabaseName);
                        caption = Resources.ReplaceConnectionCaption;
                    }
                    else
                    {
                        msg = string.Format(Resources.CreateNewConnectionReasonMismatch,
                                                        newDatabaseName);
                        caption = Resources.CreateNewConnectionCaption;
                    }
                    userIsAllDone = this.ShowQuestion(msg, caption);
                    break;
                case RecordSetComparison.NoOriginalConnection:
                    // The original location shown is the first of FileName, the text-file path,
                    // the iDoc path or the database name that is available.
                    string fileName = this.GetFileNameForComparisonMessage();

                    userIsAllDone = this.ShowQuestion(string.Format(Resources.CreateNewConnectionReasonNotFound, fileName, newDatabaseName), Resources.CreateNewConnectionCaption);
                    break;
                case RecordSetComparison.NoConnection:
                    this.ShowError(Resources.ConnectionErrorBoth, Resources.ConnectionErrorCaption);
                    break;
                case RecordSetComparison.NoNewConnection:
                    this.ShowError(string.Format(Resources.ConnectionError, newDatabaseName),
                                                 Resources.ConnectionErrorCaption);
                    break;
                case RecordSetComparison.BadParameter:
                case RecordSetComparison.Unknown:
                    // no default case
                    break;
            }

            return userIsAllDone;
        }

        private string GetFileNameForComparisonMessage()
        {
            // if there is a filename, ignore the Connection; otherwise, use it
            if (!string.IsNullOrWhiteSpace(this.FileName))
                return this.FileName;

            // Asserts and returns an empty string when there is no record set or connection.
            if (RecordSet == null || RecordSet.Connection == null)
            {
                _log.Assert("no Record Set or Connection");
                return string.Empty;
            }

            // in the case of an older file-based connection, it may not have a Dataset, but instead the filename
            ITextFileConnectionDescriptor textFileConnectionDescriptor = this.RecordSet.Connection as ITextFileConnectionDescriptor;
            // Connections of the text-file type are checked first, then iDoc ones.
            if (textFileConnectionDescriptor != null)
                return textFileConnectionDescriptor.PathName;

            // in the case of an older file-based connection, it may not have a Dataset, but instead the filename
            ISAPIDocFileConnectionDescriptor iDocFileConnectionDescriptor = this.RecordSet.Connection as ISAPIDocFileConnectionDescriptor;
            if (iDocFileConnectionDescriptor != null)
                return iDocFileConnectionDescriptor.IDocFilePathName;

            // otherwise, will have to use database name
            return RecordSet.Connection.DatabaseName;
        }

        /// <summary>
        /// With blank text or no notification service, the error is only asserted in the log and
        /// nothing is shown.
        /// </summary>
        private void ShowError(string message, string caption)
        {
            if (string.IsNullOrWhiteSpace(message) ||
                string.IsNullOrWhiteSpace(caption) ||
                this.NotificationService == null)
            {
                _log.Assert("empty error info");
                return;
            }

            this.NotificationService.Notify(message, caption,
                                    NotificationResultOption.Ok,
                                    NotificationImage.Warning);
        }

        /// <summary>
        /// The same guard returns false, so a missing service or blank text counts as a No.
        /// </summary>
        private bool ShowQuestion(string message, string caption)
        {
            if (string.IsNullOrWhiteSpace(message) ||
                string.IsNullOrWhiteSpace(caption) ||
                this.NotificationService == null)
            {
                _log.Assert("empty question info");
                return false;
            }

            NotificationResult result = this.NotificationService.Notify(message, caption,
                NotificationResultOption.YesNo,
                NotificationImage.Question);

            return result == NotificationResult.Yes;
        }

        /// <summary>
        /// Follows the same wizard, compare, merge and publish steps as
        /// CreateNamedDatabaseConnection, but names the new set from the shared name when sharing
        /// is on. Any exception is shown as an error and the method still returns true; false means
        /// the user cancelled or declined.
        /// </summary>
        private bool ConfigureConnectionInternal()
        {
            try
            {
                // get the "type" of Wizard we want to use
                WizardRunMode runMode;
                switch (this.RecordSet.DbConnectionType)
                {
                    case ConnectionType.TextFile:
                        runMode = WizardRunMode.EditFullConnection;
                        break;
                    case ConnectionType.iDoc:
                        this.ConfigureWizardForSAP();
                        runMode = WizardRunMode.EditFullConnection;
                        break;
                    default:
                        runMode = WizardRunMode.EditBasicConnectionOnly;
                        break;
                }

                // Turned off after the switch; the finally block turns it back on on every exit.
                this.RecordSet.IsNotifying = false;

                // create a NEW recordset & connection, and pass them to config UI
                RecordSetDescriptor newRecordSet = Options.CreateBlankRecordSet(this.RecordSet.Connection.DbConnectionType);
                // The wizard edits a copy, so cancelling leaves the current connection as it was.
                IDatabaseConnectionDescriptor newConnection = Options.CopyConnection(this.RecordSet.Connection);

                newRecordSet.Connection = newConnection;

                // ReSharper disable once PossibleNullReferenceException
                newRecordSet.Name = this.SharedConnection ? this.ConnectionName : newConnection.DatabaseName;

                // name will be passed to wizard (via settings) for editing
                if (!this.Wizard.ShowDialog(runMode, this.OwnerHandle, newRecordSet))
                    return false;   // the user cancelled

                // name changes are NOT passed to newRecordSet
                if (this.SharedConnection)
                {
                    // Shared connections keep the page's name on both the new set and its
                    // connection, whatever the wizard did.
                    newRecordSet.Name = this.ConnectionName;
                    newRecordSet.Connection.Name = this.ConnectionName;
                }

                // The busy cursor covers the schema comparison.
                if (this._pageView != null)
                    BusyCursor.SetBusy(this._pageView);

                // compare the two recordsets
                RecordSetComparison comparison = SchemaEngine.CompareRecordSets(this.RecordSet, newRecordSet);

                // ReSharper disable once InconsistentNaming
                bool required_userIsAllDone = comparison == RecordSetComparison.NearMatch;
                // A near match merges straight away without asking the user.
                if (required_userIsAllDone)
                {
                    // ok, we replace this one with the data from this new recordset
                    SchemaEngine.MergeRecordSets(this.RecordSet, newRecordSet);
                }
                else if (this.ShowComparisonMessage(comparison, runMode, newRecordSet.Connection.DatabaseName))
                {
                    // want to save it as a new connection... just change name possibly
                    if (runMode == WizardRunMode.EditFullConnection)
                    {
                        // In full-connection mode a Yes accepts the set, named from the shared
                        // name or else from its database name.
                        newRecordSet.Name = this.SharedConnection ? this.ConnectionName : newRecordSet.Connection.DatabaseName;
                        required_userIsAllDone = true;
                    }
                    else
                    {
                        // run the wizard again, as the connection may have changed
                        required_userIsAllDone = this.Wizard.ShowDialog(WizardRunMode.ReplaceConnection,
                                                                       this.OwnerHandle, newRecordSet);
                    }
                }

                // Declined, error or cancelled: nothing is published and the current set stays,
                // apart from the notification state.
                if (!required_userIsAllDone)
                    return false;

                if (EventPublisher != null)
                {
                    // Set before publishing so that a save triggered by the replacement, such as
                    // through CanClosePage, does not write old page values.
                    this._replacingRecordSet = true;

                    // notify close dialog with new record set
                    EventPublisher.Publish((new RecordSetMessage(this, this.RecordSet, RecordSetMessageType.ReplaceExisting) { ReplacementRecordSet = (newRecordSet) }));
                }
            }
            catch (Exception ex)
            {
                // The flattened exception message is shown under the configuring-connection
                // caption.
                this.ShowError(ex.FlattenMessage(), Resources.ConfiguringConnectionErrorCaption);
            }
            finally
            {
                // go back to previous notification state
                this.RecordSet.IsNotifying = true;
            }

            // Also reached after a caught exception.
            return true;
        }

        /// <summary>
        /// Needs both Wizard and Options, or it does nothing. The SAP file location is filled only
        /// when blank and the type definitions only when null or empty, while both handlers are
        /// always overwritten from Options.
        /// </summary>
        private void ConfigureWizardForSAP()
        {
            // double-check for the needed info or assign it
            if(this.Wizard == null || this.Options == null)
                return;

            if (string.IsNullOrWhiteSpace(this.Wizard.SAPFileLocation))
                Wizard.SAPFileLocation = Options.SAPFileLocation;

            Wizard.SAPMasterDescriptionsHandler = Options.SAPMasterDescriptionsHandler;

            Wizard.SAPTypeEditHandler = Options.SAPTypeEditHandler;

            if (Wizard.SAPIDocTypeDefinitions == null || Wizard.SAPIDocTypeDefinitions.Count == 0)
                // use the list that the UI may have already created
                Wizard.SAPIDocTypeDefinitions = Options.SAPIDocTypeDefinitions;
        }

        #endregion
        #endregion
    }
}
