/*
 * Works out where the service's SQLite database lives and how to connect to it, through one
 * eagerly created shared instance. DatabaseFilePath builds
 * CommonApplicationData\Seagull\Services\Data one level at a time, creating each missing folder.
 * It then appends a file name carrying the port of the first IPrintSchedulerService endpoint in
 * the exe's configuration. ConnectionString wraps that path, so every read of either property
 * re-reads the configuration file and re-checks the folders.
 */
using System;
using System.Configuration;
using System.IO;
using System.ServiceModel.Configuration;
using Seagull.Services.PrintScheduler.Contracts;

namespace Seagull.Services.PrintScheduler.Server.Data
{
    public sealed class PrintSchedulerDbConfigurationSingleton
    {
        const string _seagullFolder = "Seagull";
        const string _servicesFolder = "Services";
        const string _dataFolder = "Data";

        /// <summary>
        /// Created by the static initializer; the private constructor keeps this the only instance.
        /// </summary>
        private static readonly PrintSchedulerDbConfigurationSingleton _instance = new PrintSchedulerDbConfigurationSingleton();
        /// <summary>
        /// {0} receives the bracketed port, or an empty string, from FindInstanceName.
        /// </summary>
        private static string _dbFileTemplate = "PrintSchedulerDb{0}.db";

        PrintSchedulerDbConfigurationSingleton()
        {
        }

        public static PrintSchedulerDbConfigurationSingleton Instance
        {
            get
            {
                return _instance;
            }
        }

        public string DatabaseFilePath
        {
            get
            {
                // We need to create a physical file for this database.
                // If we don't and this code runs on a machine with a 64-bit processor, 
                // the following error can occur:
                // Provider type does not support the creation of databases for this connection.
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                
                folder = Path.Combine(folder, _seagullFolder);
                
                // Each level is created before the next Path.Combine so the nested folder has a
                // parent. CreateDirectoryIfNeeded swallows failures, so the path is still returned
                // and an error only appears when the file is opened.
                CreateDirectoryIfNeeded(folder);
                
                folder = Path.Combine(folder, _servicesFolder);
                
                CreateDirectoryIfNeeded(folder);

                folder = Path.Combine(folder, _dataFolder);
                
                CreateDirectoryIfNeeded(folder);

                var instanceName = FindInstanceName();
                // The file name includes the service endpoint port, e.g. port 8080 gives
                // PrintSchedulerDb[8080].db, so several instances on one machine keep separate
                // databases; without a match the name is PrintSchedulerDb.db.
                var databaseName = string.Format(_dbFileTemplate, instanceName);
                var filePath = Path.Combine(folder, databaseName);

                return (filePath);
            }
        }

        public string ConnectionString
        {
            get
            {
                // Enlist=False keeps the SQLite connection out of any ambient System.Transactions
                // transaction.
                return ("Data Source=" + DatabaseFilePath + ";Enlist=False");
            }
        }

        /// <summary>
        /// Walks services and then their endpoints in configuration order and returns the first
        /// match, so with two matching endpoints the earlier one names the file. No match, or any
        /// exception such as an unreadable configuration file or a relative address whose Port
        /// throws, gives an empty string.
        /// </summary>
        string FindInstanceName()
        {
            try
            {
                var exeConfigurationFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var serviceModel = ServiceModelSectionGroup.GetSectionGroup(exeConfigurationFile);
                if (serviceModel != null && serviceModel.Services != null)
                {
                    foreach (ServiceElement serviceElement in serviceModel.Services.Services)
                    {
                        foreach (ServiceEndpointElement element in serviceElement.Endpoints)
                        {
                            if (element.Contract == typeof (IPrintSchedulerService).FullName && element.Address != null)
                            {
                                // The port comes from the address Uri; an http address written
                                // without a port yields the scheme default, 80.
                                return("[" + element.Address.Port.ToString() + "]");
                            }
                        }
                    }
                }

                return (string.Empty);
            }
            catch
            {
                return (string.Empty);
            }
        }

        void CreateDirectoryIfNeeded(string folder)
        {
            try
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
            }
            catch
            {
            }
        }
    }
}
