using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Seagull.Data.ClientBase;

namespace Seagull.Data.TextFileClient
{
    /// <summary>
    /// Reads the records of a text file through its connection, which splits each line into
    /// fields. Opening the connection already buffers the first data record, so the first Read
    /// does not advance.
    /// </summary>
    public class TextFileDbDataReader : ClientDbDataReader
    {
        private readonly TextFileDbConnection _connection;
        private readonly List<string> _bufferedRecord = new List<string>();
        private bool _started;
        private bool _hasRecord;

        public TextFileDbDataReader(TextFileDbConnection textFileDbConnection)
        {
            _connection = textFileDbConnection;

            // Constructing a reader opens the connection if needed, so the caller doesn't have to
            // open it first.
            if (_connection.State != ConnectionState.Open)
            {
                _connection.Open();
            }
        }

        public override int FieldCount
        {
            get { return _bufferedRecord.Count; }
        }

        public override bool HasRows
        {
            get { return _hasRecord; }
        }

        public override bool IsClosed
        {
            get { return _connection.State == ConnectionState.Closed; }
        }

        public override bool Read()
        {
            _bufferedRecord.Clear();
            _hasRecord = false;
            if (_connection.State != ConnectionState.Open)
            {
                return false;
            }
            if (_started)
            {
                _connection.NextLine();
            }
            _started = true;

            int count = _connection.FieldCount;
            if (count < 0)
            {
                return false;
            }
            for (int i = 0; i < count; i++)
            {
                _bufferedRecord.Add(_connection.GetField(i));
            }
            _hasRecord = true;
            return true;
        }

        public override string GetString(int ordinal)
        {
            if (ordinal < 0 || ordinal >= FieldCount)
            {
                throw new InvalidCastException();
            }
            // An empty field value is reported as null.
            string value = _bufferedRecord[ordinal];
            return string.IsNullOrEmpty(value) ? null : value;
        }

        public override int GetValues(object[] values)
        {
            int count = 0;
            for (int i = 0; i < _bufferedRecord.Count && i < values.Length; i++)
            {
                values[i] = _bufferedRecord[i];
                count++;
            }
            return count;
        }

        public override bool IsDBNull(int ordinal)
        {
            return string.IsNullOrWhiteSpace(_bufferedRecord[ordinal]);
        }

        public override DataTable GetSchemaTable()
        {
            return _connection.GetSchema();
        }

        public override bool NextResult()
        {
            return false;
        }

        public override void Close()
        {
            _bufferedRecord.Clear();
            _connection.Close();
        }

        public override IEnumerator GetEnumerator()
        {
            return new System.Data.Common.DbEnumerator(this);
        }
    }
}
