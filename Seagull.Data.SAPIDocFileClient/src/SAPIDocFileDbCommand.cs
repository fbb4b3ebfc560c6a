using System;
using System.Data;
using System.Data.Common;

namespace Seagull.Data.SAPIDocFileClient
{
    /// <summary>
    /// Command of the SAP IDoc file client. The reader returns every record of the IDoc file; the
    /// SELECT text is applied by SAPIDocFileDbDataAdapter.
    /// </summary>
    public class SAPIDocFileDbCommand : DbCommand
    {
        public SAPIDocFileDbCommand()
        {
            CommandType = CommandType.Text;
        }

        public SAPIDocFileDbCommand(string commandText)
            : this()
        {
            CommandText = commandText;
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameterCollection DbParameterCollection
        {
            get { throw new NotSupportedException(); }
        }

        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        public override int ExecuteNonQuery()
        {
            throw new NotSupportedException();
        }

        public override object ExecuteScalar()
        {
            using (var reader = ExecuteDbDataReader(CommandBehavior.SingleRow))
            {
                return reader.Read() && reader.FieldCount > 0 ? reader.GetString(0) : null;
            }
        }

        protected override DbParameter CreateDbParameter()
        {
            throw new NotSupportedException();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return new SAPIDocFileDbDataReader((SAPIDocFileDbConnection)DbConnection, this);
        }
    }
}
