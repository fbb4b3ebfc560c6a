using System;
using System.Linq;
using System.Text;

using Seagull.BtSystem;
using Seagull.BtSystem.Server;
using Seagull.BtSystem.Support;
using Seagull.BtSystem.Diagnostics;

using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Security;

namespace Seagull.BtSystem.Server
{
    public class ServiceProperties
    {
        private static readonly System.Lazy<ServiceProperties>
            _lazyInstance = new System.Lazy<ServiceProperties>(() => new ServiceProperties());

        /// <summary>
        /// Gets the sole instance of this type.
        /// </summary>
        public static ServiceProperties Instance
        {
            get { return _lazyInstance.Value; }
        }

        // file name for storing data service options in an Xml file
        private const string DefaultFileName = @"Config.xml";

        // data elements that describe the database connection for the data service
        private readonly XmlDataService m_xmlDataService = new XmlDataService();

        // other settings like names and timeouts
        private readonly Settings m_settings = new Settings();

        private bool m_hasRealConfig;

        private ServiceProperties()
        {
            // initialize 'Database'
            m_xmlDataService.Database = new DataServiceDatabase();
            m_xmlDataService.Database.SaveRequestedPreviews = false;
            m_xmlDataService.Database.SaveRequestedPreviewsSpecified = true;

            // initialize ConnectionString with default connection string
            m_xmlDataService.Database.ConnectionString = new DataServiceDatabaseConnectionString();
            m_xmlDataService.Database.ConnectionString.Value = DataAccess.DbProviderProperties.Instance.ConnectionString;

            // initialize 'Caching'
            m_xmlDataService.Database.Cache = new DataServiceDatabaseCache();
            m_xmlDataService.Database.Cache.StopIfFreeDiskSpaceLessThan = 1000;
            m_xmlDataService.Database.Cache.StopIfFreeDiskSpaceLessThanSpecified = true;
            m_xmlDataService.Database.Cache.Enable = true;

            // initialize 'Messages'
            m_xmlDataService.Database.Messages = new MessagesType();

            // initialize Database, default level 'Warning'
            m_xmlDataService.Database.Messages.DbMessage = new MessageType();
            m_xmlDataService.Database.Messages.DbMessage.Level = TraceLevel.Warning;
            m_xmlDataService.Database.Messages.DbMessage.LevelSpecified = true;

            // initialize EventLog, default level 'Error'
            m_xmlDataService.Database.Messages.EventLogMessage = new MessageType();
            m_xmlDataService.Database.Messages.EventLogMessage.Level = TraceLevel.Error;
            m_xmlDataService.Database.Messages.EventLogMessage.LevelSpecified = true;

            // initialize editable 'Settings'..
            m_xmlDataService.Settings = new DataServiceSettings();
            m_xmlDataService.Settings.ServerPort = this.DataServiceSettings.ServerPort;
            m_xmlDataService.Settings.ServerPortSpecified = true;
            m_xmlDataService.Settings.ClientPort = this.DataServiceSettings.ClientPort;
            m_xmlDataService.Settings.ClientPortSpecified = true;
            m_xmlDataService.Settings.UseImpersonatedAccountForReprint = false;
            m_xmlDataService.Settings.UseImpersonatedAccountForReprintSpecified = true;
            m_xmlDataService.Settings.UseImpersonatedAccountForPreview = false;
            m_xmlDataService.Settings.UseImpersonatedAccountForPreviewSpecified = true;
            m_xmlDataService.Settings.SystemDbIsSetup = false;
            m_xmlDataService.Settings.SystemDbIsSetupSpecified = true;

            // ..initialize reference 'Settings'
            m_xmlDataService.Settings.ServiceName = "BarTender System Service";
            string sVersion = Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductVersion;
            m_xmlDataService.Settings.ServiceVersion = sVersion;
            m_xmlDataService.Settings.ServiceAccount = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            m_xmlDataService.Settings.IgnoreStatusPrinters = new DataServiceSettingsPrinter[3];
            m_xmlDataService.Settings.IgnoreStatusPrinters[0] = new DataServiceSettingsPrinter();
            m_xmlDataService.Settings.IgnoreStatusPrinters[0].ModelName = "Microsoft XPS Document Writer";
            m_xmlDataService.Settings.IgnoreStatusPrinters[1] = new DataServiceSettingsPrinter();
            m_xmlDataService.Settings.IgnoreStatusPrinters[1].ModelName = "Microsoft Office Document Image Writer Driver";
            m_xmlDataService.Settings.IgnoreStatusPrinters[2] = new DataServiceSettingsPrinter();
            m_xmlDataService.Settings.IgnoreStatusPrinters[2].ModelName = "Send To Microsoft OneNote Driver";
        }

        public event EventHandler PropertiesChanged;

        private void RaisePropertiesChanged()
        {
            EventHandler eventHandler = PropertiesChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new EventArgs());
            }
        }

        public XmlDataService DataServiceOptions { get { return m_xmlDataService; } }
        public Settings DataServiceSettings { get { return m_settings; } }

        public bool HasRealConfig
        {
            get { return m_hasRealConfig; }
        }

        /// <summary>
        /// Attempts reading data service configuration elements from Xml file 'Config.xml'.
        /// </summary>
        /// <remarks>
        /// Expects the config file to be present in the application configuration folder.
        /// Elements read from the Xml config file update the database connection and the
        /// data service settings.
        /// </remarks>
        public void Load()
        {
            string sDir;
            XmlSerializer serializer = new XmlSerializer(typeof(XmlDataService));
            FileStream fs = null;

            try
            {
                if (!Utils.GetConfigPath(out sDir))
                    throw new Exception(BtStringResources.BtStrings.IDS_CANNOT_FIND_CONFIG_PATH);

                sDir += "\\" + DefaultFileName;

                if (File.Exists(sDir))
                {
                    m_hasRealConfig = true;

                    fs = new FileStream(sDir, FileMode.Open, FileAccess.Read);
                    XmlReaderSettings readerSettings = new XmlReaderSettings();
                    readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                    readerSettings.XmlResolver = null;
                    XmlDataService xmlDataService;
                    using (XmlReader reader = XmlReader.Create(fs, readerSettings))
                    {
                        xmlDataService = serializer.Deserialize(reader) as XmlDataService;
                    }

                    // if we don't have a connection string, look for (and use) encrypted data
                    if (xmlDataService.Database != null &&
                        xmlDataService.Database.ConnectionString != null)
                    {
                        if (xmlDataService.Database.ConnectionString.Value == null &&
                            xmlDataService.Database.ConnectionString.EncryptedData != null &&
                            xmlDataService.Database.ConnectionString.EncryptedData.CipherData != null &&
                            xmlDataService.Database.ConnectionString.EncryptedData.CipherData.CipherValue != null)
                        {
                            using (System.Security.Cryptography.RijndaelManaged myRijndael = new System.Security.Cryptography.RijndaelManaged())
                            {
                                myRijndael.KeySize = 256;
                                myRijndael.Key = Key;
                                myRijndael.IV = IV;

                                byte[] encryptedData = Convert.FromBase64String(xmlDataService.Database.ConnectionString.EncryptedData.CipherData.CipherValue);
                                System.Security.Cryptography.ICryptoTransform decryptor = myRijndael.CreateDecryptor(Key, IV);
                                byte[] decryptedData = new byte[encryptedData.Length];
                                int lenOfText = 0;
                                using (MemoryStream memoryStream = new MemoryStream(encryptedData))
                                {
                                    using (System.Security.Cryptography.CryptoStream csStream = new System.Security.Cryptography.CryptoStream(memoryStream, decryptor, System.Security.Cryptography.CryptoStreamMode.Read))
                                    {
                                        lenOfText = csStream.Read(decryptedData, 0, decryptedData.Length);
                                    }
                                }
                                xmlDataService.Database.ConnectionString.Value = Encoding.Unicode.GetString(decryptedData, 0, lenOfText);
                            }
                        }
                        xmlDataService.Database.ConnectionString.EncryptedData = null;
                    }

                    // update database and settings
                    m_xmlDataService.Update(xmlDataService);
                }
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Saves the state of data service default connection string and configuration elements
        /// to Xml file.
        /// </summary>
        /// <remarks>
        /// The config file is stored in the application configuration folder.
        /// </remarks>
        public void Save()
        {
            string sDir;
            XmlSerializer serializer = new XmlSerializer(typeof(XmlDataService));
            FileStream fileStream = null;
            if (Seagull.BtSystem.Support.Utils.GetConfigPath(out sDir) == false)
                throw new Exception(Seagull.BtSystem.BtStringResources.BtStrings.IDS_CANNOT_FIND_CONFIG_PATH);

            sDir += "\\" + DefaultFileName;

            try
            {
                lock (m_xmlDataService)
                {
                    // we will encrypt the connection string into the configuration file
                    XmlDataService xmlDataService = (XmlDataService)m_xmlDataService.Clone();
                    using (System.Security.Cryptography.RijndaelManaged myRijndael = new System.Security.Cryptography.RijndaelManaged())
                    {
                        myRijndael.KeySize = 256;
                        myRijndael.Key = Key;
                        myRijndael.IV = IV;

                        DataServiceDatabaseConnectionStringEncryptedData encryptedData = new DataServiceDatabaseConnectionStringEncryptedData();
                        encryptedData.Type = "http://www.w3.org/2001/04/xmlenc#Element";
                        // For type attribute, the .net serializer only accepts "Element" at the end of uri.
                        // However, we need to match the Microsoft Encryption convention by redefining
                        // the type attribute to "http://www.w3.org/2001/04/xmlenc#Element".
                        // If this change can cause problem related to the serializer, then possibly,
                        // add a customized serializer as a remedy.
                        encryptedData.EncryptionMethod = new DataServiceDatabaseConnectionStringEncryptedDataEncryptionMethod();
                        encryptedData.EncryptionMethod.Algorithm = "http://www.w3.org/2001/04/xmlenc#aes256-cbc";
                        encryptedData.CipherData = new DataServiceDatabaseConnectionStringEncryptedDataCipherData();

                        System.Security.Cryptography.ICryptoTransform encryptor = myRijndael.CreateEncryptor(Key, IV);

                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            using (System.Security.Cryptography.CryptoStream csStream = new System.Security.Cryptography.CryptoStream(memoryStream, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
                            {
                                byte[] text = Encoding.Unicode.GetBytes(xmlDataService.Database.ConnectionString.Value);
                                csStream.Write(text, 0, text.Length);
                                csStream.FlushFinalBlock();
                                encryptedData.CipherData.CipherValue = Convert.ToBase64String(memoryStream.ToArray());
                            }
                        }

                        xmlDataService.Database.ConnectionString.EncryptedData = encryptedData;
                        xmlDataService.Database.ConnectionString.Value = null;

                        fileStream = new FileStream(sDir, FileMode.Create);
                        serializer.Serialize(fileStream, xmlDataService);
                        m_hasRealConfig = true;
                    }
                }
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }

        }

        /// <summary>
        /// Updates the data service with the current property values.
        /// </summary>
        /// <param name="suspendService">Indicates whether the data service should be suspended
        /// while applying the property values. If true, all data service threads are suspended
        /// and resumed afterwards.</param>
        /// <returns>True if the applying the settings was successful, otherwise false.</returns>
        /// <remarks>
        /// Use this method to update the data service settings while it is running (not stopped),
        /// or to save the state after the service is stopped.
        ///
        /// Only the Database Connection String, Database Maintenance Tasks', Message logs and
        /// diagnostic level properties are applied.
        /// </remarks>
        public bool Apply(bool suspendService)
        {
            bool threadsSuspended = false;
            try
            {
                bool valuesApplied = false;
                lock (m_xmlDataService)
                {
                    // if requested to suspend while applying changes: suspend the service
                    if (suspendService)
                    {
                        DataServiceSingleton.SuspendAllThreads();
                        threadsSuspended = true;
                    }

                    DataServiceDatabase dataServiceDatabase = DataServiceOptions.Database;
                    if (dataServiceDatabase != null)
                    {
                        DataServiceDatabaseConnectionString connectionString = dataServiceDatabase.ConnectionString;
                        if (connectionString != null && connectionString.Value != null)
                        {
                            DataAccess.DbProviderProperties.Instance.ConnectionString = DataServiceOptions.Database.ConnectionString.Value;

                            // clear the cache because it may contain items from different connection
                            DataServiceSingleton.ClearAllCaches();

                            // clear/reset the DBdeadlock reporter as well
                            DbDeadlockReporter.Instance.Reset();

                            valuesApplied = true;
                        }

                        MessagesType messages = dataServiceDatabase.Messages;
                        if (messages != null)
                        {
                            if (messages.DbMessage != null && messages.DbMessage.LevelSpecified)
                            {
                                DataServiceTrace.DefaultOptions.DbTraceLevel = messages.DbMessage.Level;
                                valuesApplied = true;
                            }

                            if (messages.EventLogMessage != null && messages.EventLogMessage.LevelSpecified)
                            {
                                DataServiceTrace.DefaultOptions.EventLogTraceLevel = messages.EventLogMessage.Level;
                                valuesApplied = true;
                            }
                        }
                    }

                    // ancillary service
                    DataServiceMaintenance maintenance = DataServiceOptions.Maintenance;
                    if (maintenance != null && maintenance.Tasks != null)
                    {
                        DataServiceMaintenanceTasksTask task = maintenance.Tasks[0];
                        MessagesType messages = task.Messages;
                        Seagull.BtSystem.Diagnostics.TraceOptions options = DataServiceTrace.GetOptions("BarTender System Maintenance");
                        if (options != null && messages != null)
                        {
                            if (messages.DbMessage != null && messages.DbMessage.LevelSpecified)
                            {
                                options.DbTraceLevel = messages.DbMessage.Level;
                            }

                            if (options != null && messages.EventLogMessage != null && messages.EventLogMessage.LevelSpecified)
                            {
                                options.EventLogTraceLevel = messages.EventLogMessage.Level;
                            }
                        }
                        valuesApplied = true;
                    }

                    if (suspendService == true)
                    {
                        // remember to resume all threads after the values have been applied
                        threadsSuspended = false;
                        DataServiceSingleton.ResumeAllThreads();
                    }

                    if (suspendService && DataServiceOptions.Settings != null)
                    {
                        // update the peer discovery (e.g., in case user changes client port number.)
                        DataServiceSingleton.StartPeerDiscoveryServer();
                    }
                }

                m_hasRealConfig = true;

                if (valuesApplied)
                    RaisePropertiesChanged();

            }
            catch (Exception ex)
            {
                if (threadsSuspended)
                    DataServiceSingleton.ResumeAllThreads();
                DataServiceTrace.TraceErrorNoDb(MsgNum.ID_UPDATING_SERVER_CONFIG_ERROR,
                    BtStringResources.BtStrings.IDS_AN_ERROR_OCCURRED_WHILE_CHANGING_SERVER_CONFIGURATION, ex);
                return false;
            }
            return true;
        }

        // Create byte array for key and initialization vector.
        // 32 bytes, set to the deployment key
        private static readonly byte[] Key = new byte[32];

        // 16 bytes
        private static readonly byte[] IV = new byte[16];
    };
}
