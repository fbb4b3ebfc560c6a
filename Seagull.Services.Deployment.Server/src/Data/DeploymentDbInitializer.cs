/*
 * Sets up the deployment database in SQLite and works out where its file is kept.
 * InitializeDatabase issues two CREATE TABLE IF NOT EXISTS statements that share one column list,
 * then calls Seed. The singleton builds the file path under the common application data folder,
 * creating missing folders as it goes, and wraps that path in the connection string.
 */
using System;
using System.Data.Entity;

namespace Seagull.Services.Deployment.Server.Data
{
    /// <summary>
    /// Creates the two deployment tables where the database file lacks them (the SQLite provider
    /// creates no schema); recorded deployments are kept.
    /// </summary>
    public class DeploymentDbInitializer : IDatabaseInitializer<DeploymentDbContext>
    {
        /// <summary>
        /// The {0} placeholder is the one column whose name differs between the two tables:
        /// TargetServer or TargetServers. The closing parenthesis ends the CREATE TABLE statement,
        /// so callers prepend the opening part.
        /// </summary>
        private const string Columns = "Name nvarchar, Description nvarchar, SourcePath nvarchar, {0} nvarchar, ServiceInstanceName nvarchar, " +
            "Port int NOT NULL, IsTest bit NOT NULL, Status int NOT NULL, DeploymentTimestamp datetime NOT NULL, Message nvarchar, " +
            "RetryDeployment bit NOT NULL, RetryWhenServiceStarts bit NOT NULL, DeploymentRetries int NOT NULL, TimeBetweenRetries int NOT NULL, " +
            "DeploymentPlanName nvarchar, Overwrite bit NOT NULL)";

        public void InitializeDatabase(DeploymentDbContext context)
        {
            // IF NOT EXISTS leaves an existing table and its rows untouched, so running this again
            // is harmless.
            context.Database.ExecuteSqlCommand("CREATE TABLE IF NOT EXISTS Deployments (GUID uniqueidentifier PRIMARY KEY, " + string.Format(Columns, "TargetServer"));
            // Scheduled rows carry an extra DeploymentFileGUID column, which is NOT NULL.
            context.Database.ExecuteSqlCommand("CREATE TABLE IF NOT EXISTS Scheduled_Deployments (GUID uniqueidentifier PRIMARY KEY, DeploymentFileGUID uniqueidentifier NOT NULL, " + string.Format(Columns, "TargetServers"));
            Seed(context);
        }

        /// <summary>
        /// Subclasses can override this to add rows; the base version only saves the context.
        /// </summary>
        protected virtual void Seed(DeploymentDbContext context)
        {
            context.SaveChanges();
        }
        /// <summary>
        /// Builds an index named after the field; for example, table Deployments and field Name
        /// give CREATE INDEX [IX_Name] ON [Deployments] ([Name]).
        /// </summary>
        private void CreateIndex(string tableName, string field, DbContext context)
        {
            context.Database.ExecuteSqlCommand(string.Format("CREATE INDEX {0} ON {1} ({2})", QuoteIdentifier("IX_" + field), QuoteIdentifier(tableName), QuoteIdentifier(field)));
        }

        private static string QuoteIdentifier(string identifier)
        {
            // Doubling ']' keeps a name inside one bracketed identifier, so "a]b" becomes
            // "[a]]b]". Null becomes "[]".
            return "[" + (identifier ?? string.Empty).Replace("]", "]]") + "]";
        }
    }

    public sealed class DeploymentDbConfigurationSingleton
    {
        private static readonly DeploymentDbConfigurationSingleton _instance = new DeploymentDbConfigurationSingleton();
        private const string _seagullFolder = "Seagull";
        private const string _servicesFolder = "Services";
        private const string _dataFolder = "Data";
        private static string _dbFile = "IntegrationDeploymentDb.db";

        private DeploymentDbConfigurationSingleton()
        { }

        public static DeploymentDbConfigurationSingleton Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Each read rebuilds the path, giving
        /// CommonApplicationData\Seagull\Services\Data\IntegrationDeploymentDb.db.
        /// </summary>
        public string DatabaseFilePath
        {
            get
            {
                string dbFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                dbFolder = System.IO.Path.Combine(dbFolder, _seagullFolder);
                CreateDirectoryIfNeeded(dbFolder);

                dbFolder = System.IO.Path.Combine(dbFolder, _servicesFolder);
                CreateDirectoryIfNeeded(dbFolder);

                dbFolder = System.IO.Path.Combine(dbFolder, _dataFolder);
                CreateDirectoryIfNeeded(dbFolder);

                return System.IO.Path.Combine(dbFolder, _dbFile);
            }
        }

        public string ConnectionString
        {
            get
            {
                // A SQLite file; GUIDs are kept as text.
                return "Data Source=" + DatabaseFilePath + ";Enlist=False;BinaryGUID=False";
            }
        }

        /// <summary>
        /// Errors are swallowed, so the path is still returned when a folder could not be created.
        /// </summary>
        private void CreateDirectoryIfNeeded(string folder)
        {
            try
            {
                if (!System.IO.Directory.Exists(folder))
                {
                    System.IO.Directory.CreateDirectory(folder);
                }
            }
            catch
            {
            }
        }
    }
}
