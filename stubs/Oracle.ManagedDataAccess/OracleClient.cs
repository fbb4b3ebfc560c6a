// Stand-in for Oracle.ManagedDataAccess (the Oracle .NET provider), which NuGet does not serve for net48.
// Only the members Seagull.Data calls. The work is handed to System.Data.Odbc, so the connection
// string given to these classes is an ODBC one (a DSN or a driver of that database).
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleConnection : DbConnection
    {
        private readonly OdbcConnection _connection;

        public OracleConnection(string connectionString)
        {
            _connection = new OdbcConnection(connectionString);
        }

        public override string ConnectionString
        {
            get { return _connection.ConnectionString; }
            set { _connection.ConnectionString = value; }
        }
        public override string Database { get { return _connection.Database; } }
        public override string DataSource { get { return _connection.DataSource; } }
        public override string ServerVersion { get { return _connection.ServerVersion; } }
        public override ConnectionState State { get { return _connection.State; } }

        public override void ChangeDatabase(string databaseName) { _connection.ChangeDatabase(databaseName); }
        public override void Open() { _connection.Open(); }
        public override void Close() { _connection.Close(); }
        public override DataTable GetSchema() { return _connection.GetSchema(); }
        public override DataTable GetSchema(string collectionName) { return _connection.GetSchema(collectionName); }
        public override DataTable GetSchema(string collectionName, string[] restrictionValues) { return _connection.GetSchema(collectionName, restrictionValues); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return _connection.BeginTransaction(isolationLevel); }
        protected override DbCommand CreateDbCommand() { return _connection.CreateCommand(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { _connection.Dispose(); }
            base.Dispose(disposing);
        }
    }

    public sealed class OracleDataAdapter : DbDataAdapter
    {
        public OracleDataAdapter(string selectCommandText, string selectConnectionString)
        {
            SelectCommand = new OdbcCommand(selectCommandText, new OdbcConnection(selectConnectionString));
        }

        internal event Action<RowUpdatingEventArgs> RowUpdating;

        protected override void OnRowUpdating(RowUpdatingEventArgs value)
        {
            if (RowUpdating != null) { RowUpdating(value); }
        }
    }

    public sealed class OracleCommandBuilder : DbCommandBuilder
    {
        public OracleCommandBuilder(OracleDataAdapter adapter)
        {
            QuotePrefix = "\"";
            QuoteSuffix = "\"";
            DataAdapter = adapter;
        }

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause) { }
        protected override string GetParameterName(int parameterOrdinal) { return "p" + parameterOrdinal; }
        protected override string GetParameterName(string parameterName) { return parameterName; }
        protected override string GetParameterPlaceholder(int parameterOrdinal) { return "?"; }

        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
        {
            var ownAdapter = (OracleDataAdapter)adapter;
            if (adapter == DataAdapter) { ownAdapter.RowUpdating -= RowUpdatingHandler; }
            else { ownAdapter.RowUpdating += RowUpdatingHandler; }
        }
    }
}
