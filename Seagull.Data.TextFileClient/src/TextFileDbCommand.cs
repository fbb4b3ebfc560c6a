using System;
using System.Data;
using System.Data.Common;

namespace Seagull.Data.TextFileClient
{
    /// <summary>
    /// Command of the text file client. The file is read whole; the SELECT text is applied by
    /// TextFileDbDataAdapter, so the reader returns every record of the file.
    /// </summary>
    public class TextFileDbCommand : DbCommand
    {
        public TextFileDbCommand()
        {
            CommandType = CommandType.Text;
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
            return new TextFileDbDataReader((TextFileDbConnection)DbConnection);
        }
    }
}
