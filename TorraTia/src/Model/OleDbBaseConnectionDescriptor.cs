/*
 * Base descriptor for file-based OLE DB connections. The constructor stores an
 * OleDbConnectionStringBuilder in the inherited Builder, and every property reads or writes
 * through it. DataSource and PathName are two names for the builder's Data Source. DatabaseName is
 * derived from Data Source or File Name, and CreateConnection wraps the current string in a new
 * OleDbConnection.
 */
using System.Data.Common;
using System.Data.OleDb;
using System.IO;
using TorraTia.Interfaces;
using Seagull.Data.Core;

namespace TorraTia.Model
{
    public class OleDbBaseConnectionDescriptor : ConnectionDescriptorBase, IFileBasedConnectionDescriptor
    {
        protected const string ProviderFactoryName = "System.Data.OleDb";

        public override string DataSource
        {
            get { return OleStringBuilder.DataSource; }
            set { OleStringBuilder.DataSource = value; }
        }

        public string PathName
        {
            get { return DataSource; }
            set { DataSource = value; }
        }

        public override string ConnectionString
        {
            get { return OleStringBuilder.ConnectionString; }
            set
            {
                // If reading the current string throws, the builder is cleared and the new value
                // is still assigned; an equal string returns without reparsing.
                try
                {
                    if (OleStringBuilder.ConnectionString == value)
                    {
                        return;
                    }
                }
                catch (System.Exception)
                {
                    OleStringBuilder.Clear();
                }
                OleStringBuilder.ConnectionString = value;
            }
        }

        public override string DatabaseName
        {
            // Data Source is tried first, then the File Name key, then the base value. For
            // example, an empty Data Source with File Name Sales returns Sales.
            get
            {
                // For Access, this returns the name of the file without the file extension
                if (!string.IsNullOrWhiteSpace(DataSource))
                {
                    return ExtractDatabaseName(DataSource);
                }

                if (!string.IsNullOrWhiteSpace(OleStringBuilder.FileName))
                {
                    return ExtractDatabaseName(OleStringBuilder.FileName);
                }

                return base.DatabaseName;
            }
        }

        public string OleDbProviderName
        {
            get
            {
                return OleStringBuilder.Provider;
            }
        }

        protected OleDbConnectionStringBuilder OleStringBuilder
        {
            // Cast with as, so this is null unless Builder holds an OleDbConnectionStringBuilder,
            // which the constructor provides.
            get { return Builder as OleDbConnectionStringBuilder; }
        }

        public OleDbBaseConnectionDescriptor(ConnectionType connectionType, string connectionString) : 
            base(connectionType)
        {
            // The builder parses the given string here; connectionType goes only to the base
            // constructor.
            Builder = new OleDbConnectionStringBuilder(connectionString);
        }

        public override DbConnection CreateConnection()
        {
            return new OleDbConnection(ConnectionString);
        }


        /// <summary>
        /// Whitespace input gives an empty string. Input that names an existing file, or contains
        /// the platform directory separator, loses its folder and extension. For example,
        /// Orders.mdb with no separator and no such file comes back unchanged, extension included.
        /// </summary>
        protected string ExtractDatabaseName(string nameOrPath)
        {
            if (string.IsNullOrWhiteSpace(nameOrPath))
                return string.Empty;

            if (File.Exists(nameOrPath) || nameOrPath.Contains(Path.DirectorySeparatorChar.ToString()))   // This is or looks like a file path
                return Path.GetFileNameWithoutExtension(nameOrPath);   // For Access, this returns the name of the file without the file extension
            
            return nameOrPath;  // Otherwise, this must just the name, so use it as-is
        }      
    }
}
