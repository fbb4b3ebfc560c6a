using Seagull.Data.Core;
using Seagull.Wpf.Mvvm;
using TorraTia.Interfaces;

namespace TorraTia.Model
{
    /// <summary>
    /// Makes the record sets, their containers and the connection descriptor of each connection type for the
    /// wizard and the Database Setup dialog.
    /// </summary>
    public class ConfigurationFactoryBase : PropertyNotifierBase, IDatabaseRecordSetFactory
    {
        public RecordSetDescriptor CreateRecordSetDescriptor(ConnectionType typeOfConnection)
        {
            return new RecordSetDescriptor(CreateConnectionDescriptor(typeOfConnection));
        }

        /// <summary>
        /// A record set with no connection yet; the caller gives it one of the type.
        /// </summary>
        public RecordSetDescriptor CreateBlankRecordSet(ConnectionType typeOfConnection = ConnectionType.None)
        {
            return new RecordSetDescriptor(null);
        }

        public RecordSetContainer CreateRecordSetContainer(RecordSetDescriptor descriptor, RecordSetContainer parent)
        {
            return new RecordSetContainer(descriptor, parent);
        }

        public RecordSetContainer CreateRecordSetContainer(string name, RecordSetContainer parent)
        {
            return new RecordSetContainer(name, parent);
        }

        /// <summary>
        /// The descriptor of a connection type, or null for a type the setup doesn't connect to.
        /// </summary>
        public IDatabaseConnectionDescriptor CreateConnectionDescriptor(ConnectionType typeOfConnection, string connectionString = null, string providerParametersString = null, bool deferInitialization = false)
        {
            connectionString = connectionString ?? string.Empty;
            switch (typeOfConnection)
            {
                case ConnectionType.Access:
                    return new AccessConnectionDescriptor(connectionString);
                case ConnectionType.Excel:
                    return new ExcelConnectionDescriptor(connectionString);
                case ConnectionType.SqlServer:
                    return new SqlServerConnectionDescriptor(connectionString);
                case ConnectionType.Oracle:
                    return new OracleConnectionDescriptor(connectionString);
                case ConnectionType.DB2:
                    return new DB2ConnectionDescriptor(connectionString);
                case ConnectionType.Informix:
                    return new InformixConnectionDescriptor(connectionString);
                case ConnectionType.OLEDB:
                    return new OleDbConnectionDescriptor(connectionString, deferInitialization);
                case ConnectionType.UDL:
                    return new UDLConnectionDescriptor(connectionString);
                case ConnectionType.ODBC:
                    return new OdbcConnectionDescriptor(connectionString);
                case ConnectionType.TextFile:
                    return new TextFileConnectionDescriptor(connectionString, providerParametersString);
                case ConnectionType.SAPIDocFile:
                    return new SAPIDocFileConnectionDescriptor(connectionString, providerParametersString, deferInitialization);
                case ConnectionType.DevExpress:
                    return new DevExpressConnectionDescriptor(connectionString);
                default:
                    return null;
            }
        }

        /// <summary>
        /// A new descriptor of the same type with the same connection information, name and sharing.
        /// </summary>
        public IDatabaseConnectionDescriptor CopyConnection(IDatabaseConnectionDescriptor connectionDescriptor)
        {
            if (connectionDescriptor == null)
            {
                return null;
            }
            var copy = CreateConnectionDescriptor(connectionDescriptor.DbConnectionType, connectionDescriptor.ConnectionString,
                connectionDescriptor is ITextFileConnectionDescriptor ? ((ITextFileConnectionDescriptor)connectionDescriptor).ProviderParametersString
                : connectionDescriptor is ISAPIDocFileConnectionDescriptor ? ((ISAPIDocFileConnectionDescriptor)connectionDescriptor).ProviderParametersString : null);
            if (copy != null)
            {
                copy.CopyConnectionInfoFrom(connectionDescriptor);
                copy.Name = connectionDescriptor.Name;
                copy.IsShared = connectionDescriptor.IsShared;
            }
            return copy;
        }
    }
}
