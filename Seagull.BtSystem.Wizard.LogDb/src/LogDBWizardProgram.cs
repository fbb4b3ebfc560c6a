using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

using Seagull.BtSystem.Client;
using Seagull.BtSystem.Wizard.LogDb;
using Seagull.BtSystem.Wizard.LogDb.Common;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("BtSystem.Tests")]

namespace Seagull.BtSystem.DatabaseWizard
{
    /// <summary>
    /// The log database wizard: the user picks a SQL server, the authentication and the database;
    /// Finish creates the database from Database\CreateDB.sql (or brings an existing one up to
    /// date with Database\UpgradeDB.sql) and hands its connection string to this machine's System
    /// Database service. Switches: /Language=culture, /ParentHWND=handle, /EnableMaintenance=bool,
    /// /Silent, /UpgradeOnly, /SQLInstaller=path.
    /// </summary>
    public class LogDBWizardProgram
    {
        private readonly WizardConfiguration m_config = WizardConfiguration.Instance;
        private readonly Logger m_logger = Logger.Instance;
        private bool m_passive;
        private bool m_enableMaintenance;
        private IntPtr m_parent = IntPtr.Zero;

        public DialogResult Result { get; private set; }

        public void SetPassive(bool passive)
        {
            m_passive = passive;
        }

        /// <summary>False for a switch it does not know or a value it cannot read.</summary>
        public bool EvaluateBaseParameters(string[] args)
        {
            m_config.Initialize();
            m_config.PassiveMode = m_passive;
            foreach (string arg in args)
            {
                int equals = arg.IndexOf('=');
                string name = (equals < 0 ? arg : arg.Substring(0, equals)).TrimStart('/', '-').ToUpperInvariant();
                string value = equals < 0 ? string.Empty : arg.Substring(equals + 1);
                try
                {
                    switch (name)
                    {
                        case "LANGUAGE":
                            m_config.UICulture = new CultureInfo(value);
                            break;
                        case "PARENTHWND":
                            m_parent = new IntPtr(long.Parse(value));
                            break;
                        case "ENABLEMAINTENANCE":
                            m_enableMaintenance = bool.Parse(value);
                            break;
                        case "SILENT":
                            m_config.SilentMode = true;
                            break;
                        case "UPGRADEONLY":
                            m_config.UpgradeOnlyMode = true;
                            break;
                        case "SQLINSTALLER":
                            m_config.InitializeSqlServerInstallerPath(value);
                            break;
                        default:
                            m_logger.Error("Unknown switch " + arg);
                            return false;
                    }
                }
                catch (Exception ex)
                {
                    m_logger.Error(arg + ": " + ex.Message);
                    return false;
                }
            }
            return true;
        }

        public void Run()
        {
            if (m_config.UICulture != null)
                System.Threading.Thread.CurrentThread.CurrentUICulture = m_config.UICulture;
            m_config.LoadSQLServerMRUs();
            m_config.InstallNewSqlInstance = false;
            m_config.CreateNewDatabase = !m_config.UpgradeOnlyMode;
            if (!m_config.IsAutomationEditionOrBetterOrNonExpiredTrial())
            {
                Result = DialogResult.Abort;
                return;
            }
            if (m_config.SilentMode)
            {
                Result = Setup() ? DialogResult.OK : DialogResult.Abort;
                return;
            }
            Application.EnableVisualStyles();
            using (var form = new WizardForm(this))
            {
                Result = m_parent == IntPtr.Zero ? form.ShowDialog() : form.ShowDialog(new ParentWindow(m_parent));
            }
        }

        /// <summary>
        /// Creates or upgrades the database and tells the service; false (with the reason logged
        /// and kept in InitializationErrors) when the server cannot be reached or a script fails.
        /// </summary>
        internal bool Setup()
        {
            m_config.SetupAttempted = true;
            m_config.SetupSuccess = false;
            try
            {
                using (var connection = new SqlConnection(m_config.GetConnectionString(false)))
                {
                    connection.Open();
                    m_config.DatabaseServerConnected = true;
                    m_config.DatabaseExists = DatabaseExists(connection, m_config.FinalDatabaseName);
                    string script = m_config.DatabaseExists ? WizardConfiguration.UpgradeDBSqlFile : WizardConfiguration.CreateDBSqlFile;
                    if (m_config.DatabaseExists || !m_config.UpgradeOnlyMode)
                        RunScript(connection, script, m_config.FinalDatabaseName);
                }
                m_config.SetupSuccess = true;
                m_config.AddOrUpdateSQLServerMRU(new ServerSelectionInfo
                {
                    ServerName = m_config.FinalDataSourceName,
                    Authentication = m_config.SqlAuthenticationType,
                    UserName = m_config.UserName
                });
                m_config.SaveSQLServerMRUs();
                TellService();
            }
            catch (SqlException ex)
            {
                m_config.DatabaseServerLoginError = !m_config.DatabaseServerConnected;
                Fail(ex);
            }
            catch (Exception ex)
            {
                Fail(ex);
            }
            return m_config.SetupSuccess;
        }

        private void Fail(Exception ex)
        {
            m_logger.Error(ex.Message);
            m_config.InitializationErrors = new[] { ex.Message };
        }

        private static bool DatabaseExists(SqlConnection connection, string database)
        {
            using (var command = new SqlCommand("SELECT COUNT(*) FROM sys.databases WHERE name = @name", connection))
            {
                command.Parameters.AddWithValue("@name", database);
                return (int)command.ExecuteScalar() > 0;
            }
        }

        /// <summary>
        /// Runs a script batch by batch (batches end at GO); $(dbname) stands for the database.
        /// A batch that needs no wrapper of its own runs inside a transaction.
        /// </summary>
        private void RunScript(SqlConnection connection, string scriptFile, string database)
        {
            var parser = new SQLScriptParser();
            var block = new SQLScriptBlock();
            var lines = File.ReadAllLines(scriptFile);
            ProgressReporter progress = ProgressReporter.Instance;
            progress.MaximumProgress = lines.Length;
            progress.SilentMode = m_config.SilentMode;
            foreach (string line in lines)
            {
                parser.ParseLine(line, block);
                progress.IncreaseProgressBy(1, null);
                if (block.Complete)
                {
                    Execute(connection, block, database);
                    block = new SQLScriptBlock();
                }
            }
            Execute(connection, block, database);
        }

        private void Execute(SqlConnection connection, SQLScriptBlock block, string database)
        {
            string sql = block.Text.Replace("$(dbname)", database.Replace("]", "]]")).Trim();
            if (sql.Length == 0)
                return;
            bool wrap = !block.NoOp && !block.Procedure && !block.HasSelectDatabase && sql.IndexOf("DATABASE", StringComparison.OrdinalIgnoreCase) < 0;
            using (SqlTransaction transaction = wrap ? connection.BeginTransaction() : null)
            using (var command = new SqlCommand(sql, connection, transaction))
            {
                command.ExecuteNonQuery();
                if (transaction != null)
                    transaction.Commit();
            }
        }

        /// <summary>Hands the database to this machine's System Database service, with maintenance when asked.</summary>
        private void TellService()
        {
            try
            {
                var helper = new ServiceClientHelper();
                helper.DataServiceConnection.ConnectLocal();
                var options = new XmlDataService
                {
                    Database = new DataServiceDatabase { ConnectionString = new DataServiceDatabaseConnectionString { Value = m_config.GetConnectionString(true) } },
                    Settings = new DataServiceSettings { SystemDbIsSetup = true, SystemDbIsSetupSpecified = true },
                    Maintenance = m_enableMaintenance ? m_config.GetActiveMaintenance() : null
                };
                helper.DataServiceConnection.GetDataService<IServerProperties>().SetServiceProperties(XmlDataService.Serialize(options), null, PropertiesActions.Replace, -1, null);
            }
            catch (Exception ex)
            {
                m_logger.Error(ex.Message);
            }
        }

        private class ParentWindow : IWin32Window
        {
            public ParentWindow(IntPtr handle) { Handle = handle; }
            public IntPtr Handle { get; private set; }
        }

        /// <summary>The wizard's page: server, authentication and database, then Finish.</summary>
        private class WizardForm : Form
        {
            private readonly LogDBWizardProgram m_program;
            private readonly ComboBox m_server = new ComboBox { Width = 260 };
            private readonly RadioButton m_windows = new RadioButton { Text = "Windows authentication", AutoSize = true, Checked = true };
            private readonly RadioButton m_sql = new RadioButton { Text = "SQL Server authentication", AutoSize = true };
            private readonly TextBox m_user = new TextBox { Width = 260 };
            private readonly TextBox m_password = new TextBox { Width = 260, UseSystemPasswordChar = true };
            private readonly TextBox m_database = new TextBox { Width = 260 };
            private readonly Label m_status = new Label { AutoSize = true, ForeColor = Color.DarkRed };

            public WizardForm(LogDBWizardProgram program)
            {
                m_program = program;
                WizardConfiguration config = program.m_config;
                Text = "System Database Setup";
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterScreen;
                MaximizeBox = MinimizeBox = false;
                foreach (ServerSelectionInfo info in config.SQLServerMRUList)
                    m_server.Items.Add(info.ServerName);
                m_server.Text = config.FinalDataSourceName;
                m_database.Text = config.FinalDatabaseName;
                var finish = new Button { Text = "Finish" };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                finish.Click += Finish;
                AcceptButton = finish;
                CancelButton = cancel;
                var layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(12), AutoSize = true };
                layout.Controls.AddRange(new Control[]
                {
                    new Label { Text = "SQL Server:", AutoSize = true }, m_server, m_windows, m_sql,
                    new Label { Text = "User name:", AutoSize = true }, m_user,
                    new Label { Text = "Password:", AutoSize = true }, m_password,
                    new Label { Text = "Database:", AutoSize = true }, m_database, m_status,
                    new FlowLayoutPanel { AutoSize = true, Controls = { finish, cancel } }
                });
                Controls.Add(layout);
                AutoSize = true;
                AutoSizeMode = AutoSizeMode.GrowAndShrink;
            }

            private void Finish(object sender, EventArgs e)
            {
                WizardConfiguration config = m_program.m_config;
                var name = new Seagull.BtSystem.DataAccess.SqlClient.SqlDSNameHelper { FullName = m_server.Text.Trim() };
                config.ExistingDataSourceServerName = name.ServerName;
                config.ExistingDataSourceInstanceName = name.InstanceName;
                config.SqlAuthenticationType = m_sql.Checked ? ESqlAuthenticationType.SqlServer : ESqlAuthenticationType.Windows;
                config.UserName = m_user.Text;
                config.Password = m_password.Text;
                if (!config.IsValidDatabaseName(m_database.Text))
                {
                    m_status.Text = "The database name is not valid.";
                    return;
                }
                config.ExistingDatabaseName = config.NewDatabaseName = m_database.Text;
                Cursor = Cursors.WaitCursor;
                bool done = m_program.Setup();
                Cursor = Cursors.Default;
                if (done)
                {
                    DialogResult = DialogResult.OK;
                    return;
                }
                m_status.Text = config.InitializationErrors != null ? string.Join(Environment.NewLine, config.InitializationErrors) : string.Empty;
            }
        }
    }
}
