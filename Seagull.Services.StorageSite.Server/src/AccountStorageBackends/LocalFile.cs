/*
 * Keeps storage accounts in one XML file that holds a serialized list of accounts. The file path
 * is a static field shared by every instance. The static constructor sets a default path under the
 * common application data folder, and both the path constructor and the AccountsFile setter
 * replace that path for all instances. Load turns the file into a dictionary keyed by account
 * name, and Save writes the dictionary's values back as a list.
 */
namespace Seagull.Services.StorageSite.Server.AccountStorageBackends
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;

    using Framework.Logging;
    using Accounts;

    /// <summary>
    ///     Implementation of <see cref="IAccountStorageBackend"/> that reads / writes data from / to a file on disk using 
    ///     XML serialization / deserialization to convert between <see cref="List{T}" /> of type <see cref="StorageAccount" /> 
    ///     and XML.
    /// </summary>
    public class LocalFile : IAccountStorageBackend
    {
        private static string _storageFilePath;

        public string AccountsFile
        {
            get { return _storageFilePath; }
            set
            {
                // Blank or whitespace values are ignored and the current path stays; the path
                // constructor makes no such check.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    _storageFilePath = value;
                }
            }
        }

        static LocalFile()
        {
            _storageFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Tidewater", @"Services", @"CloudStorage", @"Accounts.xml");
        }
        public LocalFile() { }
        public LocalFile(string filePath)
        {
            _storageFilePath = filePath;
        }

        #region IAccountStorageBackend Members

        public ConcurrentDictionary<string, StorageAccount> Load()
        {
            var storageAccounts = new ConcurrentDictionary<string, StorageAccount>();
            // The extra types let the serializer handle account subclasses inside a list of the
            // base type. Save passes the same set, and an account of a type not listed here cannot
            // be serialized.
            var ser = new XmlSerializer(typeof(List<StorageAccount>), new[] { typeof(CloudStorageAccount), typeof(FtpStorageAccount), typeof(SFtpStorageAccount), typeof(WebDavStorageAccount) });
            // A missing file gives an empty dictionary, not an error.
            if (File.Exists(_storageFilePath))
            {
                List<StorageAccount> accounts;
                using (var fs = new StreamReader(_storageFilePath))
                {
                    accounts = ser.Deserialize(fs) as List<StorageAccount>;
                }

                foreach (var account in accounts)
                {
                    // If an AccountName appears more than once, the last account read is the one
                    // kept.
                    storageAccounts[account.AccountName] = account;
                }
            }
            return storageAccounts;
        }

        public void Save(ConcurrentDictionary<string, StorageAccount> accounts)
        {
            var ser = new XmlSerializer(typeof(List<StorageAccount>), new[] { typeof(CloudStorageAccount), typeof(FtpStorageAccount), typeof(SFtpStorageAccount), typeof(WebDavStorageAccount) });
            string dir = Path.GetDirectoryName(_storageFilePath);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // StreamWriter overwrites any existing file, so the file holds only the accounts
            // passed in this call.
            using (var fs = new StreamWriter(_storageFilePath))
            {
                ser.Serialize(fs, accounts.Values.ToList());
            }
        }

        public Exception Errors { get; set; }

        #endregion
    }
}
