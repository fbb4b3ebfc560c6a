/*
 * Holds the ServiceSettings table object for the service and adds two helpers: one deletes the
 * SQLite database file and one converts string dictionary values to typed values. Both
 * constructors create a fresh ServiceSettings, which Settings then returns.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq.Expressions;
using Seagull.Framework.Extensions;

namespace Seagull.Services.PrintScheduler.Server.Data
{
    /// <summary>
    /// Used to create and manage all tables in the PrintScheduler database.
    /// </summary>
    public class PrintSchedulerDb
    {
        #region Fields

        private ServiceSettings _serviceSettingsTable;

        #endregion

        #region Constructor

        public PrintSchedulerDb()
        {
            _serviceSettingsTable = new ServiceSettings();
        }

        public PrintSchedulerDb(Guid instanceID)
        {
            _serviceSettingsTable = new ServiceSettings();
        }

        #endregion

        #region Properties

        public ServiceSettings Settings
        {
            get
            {
                return _serviceSettingsTable;
            }
        }

        #endregion

        #region Methods 

        /// <summary>
        /// Removes the file at the path the configuration singleton builds; reading that path also
        /// creates the Seagull\Services\Data folders. Every exception, such as one for a file held
        /// open elsewhere, is swallowed, so the caller cannot tell whether the file is gone.
        /// </summary>
        public void DeleteDatabase()
        {
            try
            {
                if (File.Exists(PrintSchedulerDbConfigurationSingleton.Instance.DatabaseFilePath))
                {
                    File.Delete(PrintSchedulerDbConfigurationSingleton.Instance.DatabaseFilePath);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Because every exception is caught, this returns default(T) for a missing key, a null
        /// dictionary or a failed ChangeType; for example, a missing key with T = int gives 0.
        /// </summary>
        public static T ConvertField<T>(string key, Dictionary<string, string> fields)
        {
            var retValue = default(T);
            try
            {
                retValue = fields[key].ChangeType<T>();
            }
            catch {}
            return retValue;
        }

        #endregion
    }
}
