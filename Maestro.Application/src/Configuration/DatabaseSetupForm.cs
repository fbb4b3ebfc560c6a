/*
 * Lets the user pick a SQL database by server, login, password and database name, then checks the
 * connection and may create or upgrade the database. The caller sets Server, Database, UserID and
 * Password, shows the form, and reads the same properties and DialogResult afterwards. Load fills
 * the combo boxes from registry most-recently-used lists plus the current settings. OK copies the
 * fields back, tests the connection through SqlDatabaseSetup, answers the returned status with
 * message boxes, and, when the outcome is accepted, saves the combo box lists back to the
 * registry. A failed or declined check leaves DialogResult at Abort.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Seagull.Framework;
using Seagull.Framework.Controls;
using Seagull.Framework.Setup;

using BTCnfg = EventSystem.Configuration;
using BTStore = EventSystem.Configuration.Storage;
using BTUtil = Seagull.Framework.Utility;
using Maestro.Library.Sql;

namespace Maestro.Application.Configuration
{
    /// <summary>
    /// Displays a dialog box allowing the user to select a Maestro database by specifying a server,
    /// login credentials, and a database name.
    /// </summary>
    public class DatabaseSetupForm : Seagull.Framework.Controls.FrameworkForm
    {
        #region Members

        private string _server;
        /// <summary>
        /// Gets or sets the name of the database server.
        /// </summary>
        public string Server
        {
            get { return _server; }
            set { _server = value; }
        }

        /// <summary>
        /// Shown in the password box on Load and replaced by its text on OK; unlike the other three
        /// settings it is never written to the registry lists.
        /// </summary>
        private string _password;
        /// <summary>
        /// Gets or sets the login password used to authenticate to the database.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        private string _userID;
        /// <summary>
        /// Gets or sets the login ID used to authenticate to the database.
        /// </summary>
        public string UserID
        {
            get { return _userID; }
            set { _userID = value; }
        }

        private string _database;
        /// <summary>
        /// Gets or sets the name of the database on the server.
        /// </summary>
        public string Database
        {
            get { return _database; }
            set { _database = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public DatabaseSetupForm()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The registry lists load first because LoadMRUList clears each combo it has a stored list
        /// for. Inserting the current settings afterwards keeps them: stored servers [A, B] with
        /// Server set to C give items [C, A, B] and the text C.
        /// </summary>
        private void DatabaseSetup_Load( object sender, EventArgs e )
        {
            LoadMRUList();

            // Add each current setting to the top of its list if it is not already
            // in the MRU list.
            if ( _database != null && _database.Length > 0 &&
                !this.comboBoxDatabaseName.Items.Contains( _database ) )
            {
                this.comboBoxDatabaseName.Items.Insert( 0, _database );
            }
            if ( _server != null && _server.Length > 0 &&
                !this.comboBoxServerName.Items.Contains( _server ) )
            {
                this.comboBoxServerName.Items.Insert( 0, _server );
            }
            if ( _userID != null && _userID.Length > 0 &&
                !this.comboBoxLogin.Items.Contains( _userID ) )
            {
                this.comboBoxLogin.Items.Insert( 0, _userID );
            }

            this.comboBoxDatabaseName.Text = _database;
            this.comboBoxServerName.Text = _server;
            this.comboBoxLogin.Text = _userID;
            this.textBoxPassword.Text = _password;

            // The OK button is enabled if all combo boxes have some text in them.
            this.buttonOK.Enabled = OkValid();
        }

        private void buttonOK_Click( object sender, EventArgs e )
        {
            // Later branches may overwrite this with Abort. Any value other than None closes a
            // modal form once the handler returns, so the caller must tell OK from Abort.
            this.DialogResult = DialogResult.OK;

            // The properties take the entered values before the test, so they report them even
            // when the result ends up Abort.
            this._database = this.comboBoxDatabaseName.Text;
            this._server = this.comboBoxServerName.Text;
            this._userID = this.comboBoxLogin.Text;
            this._password = this.textBoxPassword.Text;

            // These flags decide what happens after the switch: create the database, upgrade its
            // schema, and save the lists. Only DatabaseNotPresent sets the create flag and only
            // SchemaVersionMismatch sets the upgrade flag, so at most one of the two is ever true.
            bool bSave = false;
            bool bUpgradeSchema = false;
            bool bCreateDatabase = false;

            // The database name stays out of this string and goes to SqlDatabaseSetup as a
            // separate argument. The builder adds quoting to values that need it.
            System.Data.Common.DbConnectionStringBuilder builder = new System.Data.Common.DbConnectionStringBuilder();
            builder["server"] = this._server;
            builder["uid"] = this._userID;
            builder["pwd"] = this._password;
            string connectionString = builder.ConnectionString;
            SqlDatabaseSetup setup = new SqlDatabaseSetup( connectionString, this._database );

            string version;
            // The status decides the branch; version is read only in the SchemaVersionMismatch
            // case.
            SqlDatabaseSetupStatus status = (SqlDatabaseSetupStatus)setup.TestDatabaseConnection( out version );
            switch ( status )
            {
                case SqlDatabaseSetupStatus.NoError:
                    bSave = true;
                    break;
                // Yes marks the database for creation and for saving the lists; No aborts without
                // saving.
                case SqlDatabaseSetupStatus.DatabaseNotPresent:
                    DialogResult result = System.Windows.Forms.MessageBox.Show(
                        String.Format( "The database '{0}' is not on the server '{1}'.  Would you " +
                        "like to create the database?", this._database, this._server ),
                        "Database not present",
                        System.Windows.Forms.MessageBoxButtons.YesNo,
                        System.Windows.Forms.MessageBoxIcon.Warning );
                    if ( result == System.Windows.Forms.DialogResult.Yes )
                    {
                        bCreateDatabase = true;
                        bSave = true;
                    }
                    else
                    {
                        this.DialogResult = System.Windows.Forms.DialogResult.Abort;
                    }
                    break;
                // Each error status shows its message and aborts without saving the lists.
                case SqlDatabaseSetupStatus.LoginFailed:
                    System.Windows.Forms.MessageBox.Show(
                        String.Format( "Could not log onto database server '{0}' using the provided credentials.", this._server ),
                        "Database server login failed",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error );
                    this.DialogResult = System.Windows.Forms.DialogResult.Abort;
                    break;
                case SqlDatabaseSetupStatus.MissingSchemaInformation:
                    System.Windows.Forms.MessageBox.Show(
                        String.Format( "The database '{0}' on '{1}' is missing schema information.  {2}",
                        this._database, this._server, "Please contact your database administrator." ),
                        "Missing Database Schema Information",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error );
                    this.DialogResult = System.Windows.Forms.DialogResult.Abort;
                    break;
                case SqlDatabaseSetupStatus.SchemaVersionMismatch:
                    int schemaComp = this.CompareSchemaVersions( version );
                    if ( schemaComp > 0 )
                    {
                        DialogResult result2 =
                            System.Windows.Forms.MessageBox.Show( String.Format( "{0}: {1}\n{2}: {3}\n\n{4}",
                            new object[]
                                {
                                    "Application Schema Version",
                                    "0.2.1",
                                    "Server Schema Version",
                                    version, String.Format( "The database schema on '{0}' is out of date.  Do you wish to upgrade the database?", this._server )
                                } ),
                            "Database Schema Mismatch",
                            System.Windows.Forms.MessageBoxButtons.YesNoCancel,
                            System.Windows.Forms.MessageBoxIcon.Warning );
                        if ( result2 == System.Windows.Forms.DialogResult.Yes )
                        {
                            bUpgradeSchema = true;
                            bSave = true;
                        }
                        else if ( result2 == System.Windows.Forms.DialogResult.No )
                        {
                            bSave = true;
                        }
                        else
                        {
                            this.DialogResult = System.Windows.Forms.DialogResult.Abort;
                        }
                    }
                    else if ( schemaComp < 0 )
                    {
                        DialogResult result2 =
                            System.Windows.Forms.MessageBox.Show( String.Format( "{0}: {1}\n{2}: {3}\n\n{4}",
                            new object[]
                                {
                                    "Application Schema Version",
                                    "0.2.1",
                                    "Server Schema Version",
                                    version, String.Format( "The database on '{0}' has a higher schema version!  Do you still wish to use it?", this._server )
                                } ),
                            "Database Schema Mismatch",
                            System.Windows.Forms.MessageBoxButtons.YesNo,
                            System.Windows.Forms.MessageBoxIcon.Warning );
                        if ( result2 == System.Windows.Forms.DialogResult.Yes )
                        {
                            bSave = true;
                        }
                        else
                        {
                            bSave = false;
                            this.DialogResult = System.Windows.Forms.DialogResult.Abort;
                        }
                    }
                    break;
                case SqlDatabaseSetupStatus.InvalidServerConnection:
                    System.Windows.Forms.MessageBox.Show(
                        String.Format( "Could not connect to database server '{0}'.  {1}",
                        this._server, "Please contact your database administrator." ),
                        "Could not connect to database server",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error );
                    this.DialogResult = System.Windows.Forms.DialogResult.Abort;
                    break;
                // Any other status value gets the same message as InvalidServerConnection.
                default:
                    System.Windows.Forms.MessageBox.Show(
                        String.Format( "Could not connect to database server '{0}'.  {1}",
                        this._server, "Please contact your database administrator." ),
                        "Could not connect to database server",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error );
                    this.DialogResult = System.Windows.Forms.DialogResult.Abort;
                    break;
            }

            // If creation or the upgrade throws, the exception is reported and the result becomes
            // Abort. bSave is already true at that point, so the lists are still saved below.
            if ( bCreateDatabase )
            {
                try
                {
                    setup.CreateDatabase();
                }
                catch ( Exception ex )
                {
                    System.Windows.Forms.MessageBox.Show(
                        String.Format( "Could not create '{0}' on '{1}'.  Reason: {2}", this._database,
                        this._server, ex.Message ),
                        "Database creation failed",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error );
                    this.DialogResult = System.Windows.Forms.DialogResult.Abort;
                }
            }
            else if ( bUpgradeSchema )
            {
                try
                {
                    setup.UpgradeDatabase();
                }
                catch ( Exception ex )
                {
                    System.Windows.Forms.MessageBox.Show(
                        string.Format(
                        "Could not upgrade '{0}' on '{1}' to version '{2}'.  Reason: {3}",
                        this._database, this._server, "0.2.1", ex.Message ),
                        "Database upgrade failed",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error );
                    this.DialogResult = System.Windows.Forms.DialogResult.Abort;
                }
            }

            // Reached with bSave true only on paths the user accepted, even if the following
            // create or upgrade failed.
            if ( bSave )
            {
                // Save all combo box items to the MRU lists of each.
                SaveMRUList();
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Loads the most recently used lists from the registry into the combo boxes.
        /// </summary>
        private void LoadMRUList()
        {
            // Each registry value is read as a string array. A missing value or one of another
            // type gives null, which leaves that combo's existing items untouched. A value that is
            // present replaces the combo's items wholesale.
            using ( Microsoft.Win32.RegistryKey key = BTUtil.RegistryUtility.OpenKeyReadOnly( BTStore.Registry.RootName, "UserRoot:MRU" ) )
            {
                if ( key != null )
                {
                    string[] mruDbNames = key.GetValue( "SQL Database Name" ) as string[];
                    string[] mruServerNames = key.GetValue( "SQL Server Name" ) as string[];
                    string[] mruUserNames = key.GetValue( "SQL User Name" ) as string[];

                    if ( mruDbNames != null )
                    {
                        this.comboBoxDatabaseName.Items.Clear();
                        foreach ( string s in mruDbNames )
                        {
                            this.comboBoxDatabaseName.Items.Add( s );
                        }
                    }

                    if ( mruServerNames != null )
                    {
                        this.comboBoxServerName.Items.Clear();
                        foreach ( string s in mruServerNames )
                        {
                            this.comboBoxServerName.Items.Add( s );
                        }
                    }

                    if ( mruUserNames != null )
                    {
                        this.comboBoxLogin.Items.Clear();
                        foreach ( string s in mruUserNames )
                        {
                            this.comboBoxLogin.Items.Add( s );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the combo box items as the most recently used lists in the registry.
        /// </summary>
        private void SaveMRUList()
        {
            // The entered text goes to the top of each list before writing, so the newest choice
            // comes first next time.
            UpdateMRU( this.comboBoxDatabaseName );
            UpdateMRU( this.comboBoxServerName );
            UpdateMRU( this.comboBoxLogin );

            // CreateKey's result is used without a null check.
            using ( Microsoft.Win32.RegistryKey key = BTUtil.RegistryUtility.CreateKey( BTStore.Registry.RootName, "UserRoot:MRU" ) )
            {
                key.SetValue( "SQL Database Name", this.GetItemStrings( this.comboBoxDatabaseName ) );
                key.SetValue( "SQL Server Name", this.GetItemStrings( this.comboBoxServerName ) );
                key.SetValue( "SQL User Name", this.GetItemStrings( this.comboBoxLogin ) );
            }
        }

        /// <summary>
        /// Empty text and text already in the list change nothing, so the order is not refreshed
        /// and no trimming happens. Otherwise the text goes in at the top and the list is cut to
        /// 10: items A to J plus K give K, A to I.
        /// </summary>
        private void UpdateMRU( ComboBox comboBox )
        {
            if ( comboBox.Text != "" && !comboBox.Items.Contains( comboBox.Text ) )
            {
                comboBox.Items.Insert( 0, comboBox.Text );
                while ( comboBox.Items.Count > 10 )
                {
                    comboBox.Items.RemoveAt( 10 );
                }
            }
        }

        /// <summary>
        /// Converts the items with ToString so that SetValue receives a string array.
        /// </summary>
        private string[] GetItemStrings( ComboBox comboBox )
        {
            string[] items = new string[comboBox.Items.Count];
            for ( int nCtrl = 0; nCtrl < comboBox.Items.Count; ++nCtrl )
            {
                items[nCtrl] = comboBox.Items[nCtrl].ToString();
            }

            return items;
        }

        /// <summary>
        /// Returns 0 when the strings are equal. Otherwise it returns the difference of the first
        /// differing part among major, minor and build, where missing parts count as 0 and parts
        /// after the third are ignored. Server version 0.1.5 gives 2 − 1 = 1, 1.0 gives 0 − 1 = −1,
        /// and 0.2 gives build 1 − 0 = 1. A non-numeric part makes int.Parse throw FormatException,
        /// which nothing here catches.
        /// </summary>
        private int CompareSchemaVersions( string schemaVersionOnServer )
        {
            int schemaCompare = 0;

            // This application schema version also appears in the mismatch and upgrade messages in
            // buttonOK_Click; every copy has to match.
            if ( "0.2.1" != schemaVersionOnServer )
            {
                string[] sqlTokens = "0.2.1".Split( '.' );
                string[] serverTokens = schemaVersionOnServer.Split( '.' );

                int sqlMajor = 0;
                int sqlMinor = 0;
                int sqlBuild = 0;

                if ( sqlTokens.Length >= 3 )
                {
                    sqlMajor = int.Parse( sqlTokens[0] );
                    sqlMinor = int.Parse( sqlTokens[1] );
                    sqlBuild = int.Parse( sqlTokens[2] );
                }
                else if ( sqlTokens.Length == 2 )
                {
                    sqlMajor = int.Parse( sqlTokens[0] );
                    sqlMinor = int.Parse( sqlTokens[1] );
                }
                else if ( sqlTokens.Length == 1 )
                {
                    sqlMajor = int.Parse( sqlTokens[0] );
                }

                int serverMajor = 0;
                int serverMinor = 0;
                int serverBuild = 0;

                if ( serverTokens.Length >= 3 )
                {
                    serverMajor = int.Parse( serverTokens[0] );
                    serverMinor = int.Parse( serverTokens[1] );
                    serverBuild = int.Parse( serverTokens[2] );
                }
                else if ( serverTokens.Length == 2 )
                {
                    serverMajor = int.Parse( serverTokens[0] );
                    serverMinor = int.Parse( serverTokens[1] );
                }
                else if ( serverTokens.Length == 1 )
                {
                    serverMajor = int.Parse( serverTokens[0] );
                }

                // Only the sign is used by the caller. The magnitude is just the difference of the
                // first unequal part.
                schemaCompare = sqlMajor - serverMajor;
                if ( schemaCompare == 0 )
                {
                    schemaCompare = sqlMinor - serverMinor;
                    if ( schemaCompare == 0 )
                    {
                        schemaCompare = sqlBuild - serverBuild;
                    }
                }
            }

            return schemaCompare;
        }

        /// <summary>
        /// The password is not checked, so an empty password still enables OK; text made only of
        /// spaces counts as present.
        /// </summary>
        private bool OkValid()
        {
            return this.comboBoxDatabaseName.Text.Length > 0 &&
                this.comboBoxServerName.Text.Length > 0 &&
                this.comboBoxLogin.Text.Length > 0;
        }

        #endregion

        #region Designer Generated Code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelServerName;
        private System.Windows.Forms.Label labelLogin;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.ComboBox comboBoxServerName;
        private System.Windows.Forms.ComboBox comboBoxLogin;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.Label labelDatabaseName;
        private System.Windows.Forms.ComboBox comboBoxDatabaseName;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Button buttonHelp;
        private TextBox textBoxDatabaseType;
        private Label labelDatabaseType;

        /// <summary>
        /// Disposes the designer container only for an explicit dispose, then lets the base form
        /// release its own resources.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( DatabaseSetupForm ) );
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelServerName = new System.Windows.Forms.Label();
            this.labelLogin = new System.Windows.Forms.Label();
            this.labelPassword = new System.Windows.Forms.Label();
            this.comboBoxServerName = new System.Windows.Forms.ComboBox();
            this.comboBoxLogin = new System.Windows.Forms.ComboBox();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.labelDatabaseName = new System.Windows.Forms.Label();
            this.comboBoxDatabaseName = new System.Windows.Forms.ComboBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonHelp = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.textBoxDatabaseType = new System.Windows.Forms.TextBox();
            this.labelDatabaseType = new System.Windows.Forms.Label();
            this.flowLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources( this.buttonOK, "buttonOK" );
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler( this.buttonOK_Click );
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources( this.buttonCancel, "buttonCancel" );
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // labelServerName
            // 
            resources.ApplyResources( this.labelServerName, "labelServerName" );
            this.labelServerName.Name = "labelServerName";
            // 
            // labelLogin
            // 
            resources.ApplyResources( this.labelLogin, "labelLogin" );
            this.labelLogin.Name = "labelLogin";
            // 
            // labelPassword
            // 
            resources.ApplyResources( this.labelPassword, "labelPassword" );
            this.labelPassword.Name = "labelPassword";
            // 
            // comboBoxServerName
            // 
            resources.ApplyResources( this.comboBoxServerName, "comboBoxServerName" );
            this.comboBoxServerName.FormattingEnabled = true;
            this.comboBoxServerName.Name = "comboBoxServerName";
            this.comboBoxServerName.Leave += new System.EventHandler( this.comboBox_Leave );
            // 
            // comboBoxLogin
            // 
            resources.ApplyResources( this.comboBoxLogin, "comboBoxLogin" );
            this.comboBoxLogin.FormattingEnabled = true;
            this.comboBoxLogin.Name = "comboBoxLogin";
            this.comboBoxLogin.Leave += new System.EventHandler( this.comboBox_Leave );
            // 
            // textBoxPassword
            // 
            resources.ApplyResources( this.textBoxPassword, "textBoxPassword" );
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.UseSystemPasswordChar = true;
            // 
            // labelDatabaseName
            // 
            resources.ApplyResources( this.labelDatabaseName, "labelDatabaseName" );
            this.labelDatabaseName.Name = "labelDatabaseName";
            // 
            // comboBoxDatabaseName
            // 
            resources.ApplyResources( this.comboBoxDatabaseName, "comboBoxDatabaseName" );
            this.comboBoxDatabaseName.FormattingEnabled = true;
            this.comboBoxDatabaseName.Name = "comboBoxDatabaseName";
            this.comboBoxDatabaseName.Leave += new System.EventHandler( this.comboBox_Leave );
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources( this.flowLayoutPanel1, "flowLayoutPanel1" );
            this.tableLayoutPanel1.SetColumnSpan( this.flowLayoutPanel1, 2 );
            this.flowLayoutPanel1.Controls.Add( this.buttonHelp );
            this.flowLayoutPanel1.Controls.Add( this.buttonCancel );
            this.flowLayoutPanel1.Controls.Add( this.buttonOK );
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // buttonHelp
            // 
            resources.ApplyResources( this.buttonHelp, "buttonHelp" );
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new System.EventHandler( this.buttonHelp_Click );
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources( this.tableLayoutPanel1, "tableLayoutPanel1" );
            this.tableLayoutPanel1.Controls.Add( this.flowLayoutPanel1, 0, 5 );
            this.tableLayoutPanel1.Controls.Add( this.labelDatabaseName, 0, 1 );
            this.tableLayoutPanel1.Controls.Add( this.comboBoxDatabaseName, 1, 1 );
            this.tableLayoutPanel1.Controls.Add( this.labelPassword, 0, 4 );
            this.tableLayoutPanel1.Controls.Add( this.labelLogin, 0, 3 );
            this.tableLayoutPanel1.Controls.Add( this.labelServerName, 0, 2 );
            this.tableLayoutPanel1.Controls.Add( this.comboBoxServerName, 1, 2 );
            this.tableLayoutPanel1.Controls.Add( this.comboBoxLogin, 1, 3 );
            this.tableLayoutPanel1.Controls.Add( this.textBoxPassword, 1, 4 );
            this.tableLayoutPanel1.Controls.Add( this.textBoxDatabaseType, 1, 0 );
            this.tableLayoutPanel1.Controls.Add( this.labelDatabaseType, 0, 0 );
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // textBoxDatabaseType
            // 
            resources.ApplyResources( this.textBoxDatabaseType, "textBoxDatabaseType" );
            this.textBoxDatabaseType.Name = "textBoxDatabaseType";
            this.textBoxDatabaseType.ReadOnly = true;
            // 
            // labelDatabaseType
            // 
            resources.ApplyResources( this.labelDatabaseType, "labelDatabaseType" );
            this.labelDatabaseType.Name = "labelDatabaseType";
            // 
            // DatabaseSetupForm
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources( this, "$this" );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add( this.tableLayoutPanel1 );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "DatabaseSetupForm";
            this.ShowInTaskbar = false;
            this.Click += new System.EventHandler( this.DatabaseSetupForm_Click );
            this.Load += new System.EventHandler( this.DatabaseSetup_Load );
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler( this.DatabaseSetupForm_HelpRequested );
            this.flowLayoutPanel1.ResumeLayout( false );
            this.tableLayoutPanel1.ResumeLayout( false );
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout( false );
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Shared by all three combo boxes. OK's enabled state is re-evaluated only when focus
        /// leaves one of them, not on each keystroke.
        /// </summary>
        private void comboBox_Leave( object sender, EventArgs e )
        {
            buttonOK.Enabled = OkValid();
        }

        /// <summary>
        /// A click on the form's own surface opens help the same way the Help button does.
        /// </summary>
        private void DatabaseSetupForm_Click( object sender, EventArgs e )
        {
            OnHelpRequested( new System.Windows.Forms.HelpEventArgs( System.Windows.Forms.Control.MousePosition ) );
        }

        private void buttonHelp_Click( object sender, EventArgs e )
        {
            OnHelpRequested( new System.Windows.Forms.HelpEventArgs( System.Windows.Forms.Control.MousePosition ) );
        }

        /// <summary>
        /// F1 and both click handlers end here. Marking the event handled stops it from passing on
        /// to a parent control.
        /// </summary>
        private void DatabaseSetupForm_HelpRequested( object sender, System.Windows.Forms.HelpEventArgs hlpevent )
        {
            HelpUtility.ShowTopic( "DatabaseSetupForm.html" );
            hlpevent.Handled = true;
        } 
    } // end of class
} // end of namespace
