using IBM.Data.DB2;
using TorraTia.DataAccess;
using Seagull.Data.Core;
using Seagull.Data.Databases;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using System;

namespace TorraTia.Model
{
    /// <summary>
    /// Wraps a DB2 connection string builder for Informix; the builder exists only when the
    /// Informix client is installed.
    /// </summary>
    public class InformixConnectionDescriptor : ConnectionDescriptorBase
    {
        #region Private Fields

        /// <summary>
        /// Stays null when the client is missing, so the credential, server and database properties
        /// then fail on access.
        /// </summary>
        DB2ConnectionStringBuilder _db2Builder;

        #endregion

        #region Properties

        public override string UserName
        {
            get
            {
                return _db2Builder.UserID;
            }
            set
            {
                _db2Builder.UserID = value;
            }
        }

        public override string Password
        {
            get
            {
                return _db2Builder.Password;
            }
            set
            {
                _db2Builder.Password = value;
            }
        }

        public override string DataSource
        {
            get
            {
                return _db2Builder.Server;
            }

            set
            {
                _db2Builder.Server = value;
            }
        }

        public override string ConnectionString
        {
            get
            {
                // Goes through the base Builder, which is the same object as _db2Builder when the
                // client is installed.
                return Builder.ConnectionString;
            }
            set
            {
                // Skips reassignment when unchanged, so parsing the same string again leaves the
                // builder's current values alone.
                if (Builder.ConnectionString == value)
                {
                    return;
                }

                Builder.ConnectionString = value;
            }
        }

        public override string DatabaseName
        {
            get
            {
                return _db2Builder.Database;
            }
            set
            {
                if (_db2Builder.Database == value)
                {
                    return;
                }

                _db2Builder.Database = value;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connectionString"></param>
        public InformixConnectionDescriptor(string connectionString) : base(ConnectionType.Informix)
        {
            try
            {
                // Is Informix client installed?
                connectionString = connectionString ?? string.Empty;
                // DB2 builder types are only created when the client is present; the schema
                // provider below is set up either way.
                if (InformixDatabaseInterface.IsInformixInstalled)
                {
                    // Yes, create connection string builder.
                    // Informix .Net client a full ODBC driver needs to be installed, which is only available a the Informix server CD.
                    // Since this software is not widely available, the code will check if it's not present.
                    _db2Builder = new DB2ConnectionStringBuilder(connectionString);
                    Builder = _db2Builder;
                }

                // Create table schema provider
                SchemaProvider = new DbSchemaProviderInformix(DB2Factory.Instance, new DescriptorFactory( new DefaultSyntaxHelper( ConnectionType.Informix, "") ));
                // Empty connection string?
                if (string.IsNullOrEmpty(connectionString))
                {
                    // Without a connection string there is no user, so StandardLogon keeps its
                    // base value.
                    return;
                }

                // A non-blank user name means the string carries credentials; otherwise another
                // logon mode is assumed.
                StandardLogon = !string.IsNullOrWhiteSpace(UserName);
            }
            catch(Exception ex)
            {
                // Constructor failures are logged instead of thrown; a connection string the
                // installed client can't read leaves an empty builder, and the schema provider may
                // be missing.
                _log.Assert(ex.FlattenMessage());
                if (_db2Builder == null && InformixDatabaseInterface.IsInformixInstalled)
                {
                    _db2Builder = new DB2ConnectionStringBuilder(string.Empty);
                    Builder = _db2Builder;
                }
            }
        }

        #endregion

        /// <summary>
        /// Create connection for database
        /// </summary>
        public override System.Data.Common.DbConnection CreateConnection()
        {
            // Check if Informix Client is installed
            if (!InformixDatabaseInterface.IsInformixInstalled)
            {
                // Callers must handle null when no Informix client is installed.
                return null;
            }

            // Informix.Net was installed, create connection
            return new IBM.Data.DB2.DB2Connection(ConnectionString);
        }

        #region Fields

        static Log _log = new Log();

        #endregion
    }
}
