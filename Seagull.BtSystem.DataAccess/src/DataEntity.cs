using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace Seagull.BtSystem.DataAccess
{
    /// <summary>
    /// A row of the System Database read and written through its entity.
    /// </summary>
    public interface IDataEntity
    {
        int ID { get; set; }
        int Find(bool useTransaction, bool bySelected, ETableLockType lockType);
        int SaveUnique(out bool bUnique);
    }

    /// <summary>
    /// Base of the entities: a row of one table with an identity column. The columns assigned
    /// since the entity was made (or since ToggleAllSelected(false)) are the row's selected
    /// columns: Find looks the row up by them (by the secondary key alone once
    /// FlagSelectedForSubKey is set), Save inserts them and Update writes them to the row of ID.
    /// Values are sent as parameters.
    /// </summary>
    public abstract class DataEntity : IDataEntity
    {
        private readonly string m_table;
        private readonly string m_idColumn;
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
        private readonly List<string> m_selected = new List<string>();
        private bool m_bySubKey;

        protected DataEntity(string table, string idColumn)
        {
            m_table = table;
            m_idColumn = idColumn;
        }

        public EntityConnection Connection { get; set; }

        public int ID
        {
            get { return Get<int>(m_idColumn, int.MinValue); }
            set { Set(m_idColumn, value); }
        }

        public byte[] SecondaryKey
        {
            get { return Get<byte[]>("SecondaryKey", null); }
            set { Set("SecondaryKey", value); }
        }

        protected T Get<T>(string column, T defaultValue = default(T))
        {
            object value;
            if (!m_values.TryGetValue(column, out value) || value == null || value == DBNull.Value)
                return typeof(T) == typeof(object) ? (T)(object)DBNull.Value : defaultValue;
            if (typeof(T) == typeof(object))
                return (T)value;
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return value is T ? (T)value : (T)Convert.ChangeType(value, type);
        }

        protected void Set(string column, object value)
        {
            m_values[column] = value;
            if (!m_selected.Contains(column))
                m_selected.Add(column);
        }

        public void ToggleAllSelected(bool selected)
        {
            m_selected.Clear();
            if (selected)
                m_selected.AddRange(m_values.Keys);
        }

        public void FlagSelectedForSubKey(bool bySubKey)
        {
            m_bySubKey = bySubKey;
        }

        private DbCommand NewCommand(string sql, IEnumerable<string> columns)
        {
            DbCommand command = Connection.Command;
            command.CommandText = sql;
            foreach (string column in columns.Distinct())
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@" + column;
                object value;
                m_values.TryGetValue(column, out value);
                parameter.Value = value ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        private List<string> KeyColumns(bool bySelected)
        {
            if (m_bySubKey && m_values.ContainsKey("SecondaryKey"))
                return new List<string> { "SecondaryKey" };
            if (!bySelected || Support.Utils.IsValidID(ID))
                return m_values.ContainsKey(m_idColumn) ? new List<string> { m_idColumn } : new List<string>();
            return m_selected.Where(c => c != m_idColumn).ToList();
        }

        private string Select(List<string> keys, ETableLockType lockType, bool top)
        {
            string hint = lockType == ETableLockType.HoldLocks ? " WITH (HOLDLOCK)" : lockType == ETableLockType.Blocking ? " WITH (UPDLOCK, HOLDLOCK)" : string.Empty;
            return string.Format("SELECT {0}* FROM [{1}]{2}{3}", top ? "TOP 1 " : string.Empty, m_table, hint,
                keys.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", keys.Select(c => "[" + c + "] = @" + c)));
        }

        private void Read(IDataRecord record)
        {
            for (int i = 0; i < record.FieldCount; i++)
                m_values[record.GetName(i)] = record.GetValue(i);
        }

        /// <summary>Reads the row found by the selected columns (or by ID); the number of rows found (0 or 1).</summary>
        public int Find(bool useTransaction, bool bySelected, ETableLockType lockType)
        {
            Connection.Open();
            List<string> keys = KeyColumns(bySelected);
            using (DbCommand command = NewCommand(Select(keys, lockType, true), keys))
            using (DbDataReader reader = command.ExecuteReader())
            {
                if (!reader.Read())
                    return 0;
                Read(reader);
                return 1;
            }
        }

        public int Find(bool useTransaction, bool bySelected)
        {
            return Find(useTransaction, bySelected, ETableLockType.None);
        }

        /// <summary>The ID of the row found by the selected columns, else int.MinValue.</summary>
        public int LookupKey(bool useTransaction, bool bySelected)
        {
            return Find(useTransaction, bySelected) > 0 ? ID : int.MinValue;
        }

        /// <summary>All rows found by the selected columns, each as its own entity.</summary>
        public List<T> LoadCollection<T>(bool useTransaction, bool bySelected, ETableLockType lockType) where T : DataEntity, new()
        {
            Connection.Open();
            List<string> keys = KeyColumns(bySelected);
            var rows = new List<T>();
            using (DbCommand command = NewCommand(Select(keys, lockType, false), keys))
            using (DbDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    T row = EntityFactory.CreateEntity<T>(Connection);
                    row.Read(reader);
                    rows.Add(row);
                }
            }
            return rows.Count > 0 ? rows : null;
        }

        /// <summary>Inserts the selected columns; the new row's ID.</summary>
        public int Save()
        {
            Connection.Open();
            List<string> columns = m_selected.Where(c => c != m_idColumn).ToList();
            string sql = string.Format("INSERT INTO [{0}] ({1}) VALUES ({2}); SELECT CAST(SCOPE_IDENTITY() AS int)", m_table,
                string.Join(", ", columns.Select(c => "[" + c + "]")), string.Join(", ", columns.Select(c => "@" + c)));
            using (DbCommand command = NewCommand(sql, columns))
                ID = Convert.ToInt32(command.ExecuteScalar());
            return ID;
        }

        public int Insert(bool useTransaction)
        {
            return Save();
        }

        /// <summary>Saves the row unless one with the same selected columns exists; either way ID is the row's.</summary>
        public int SaveUnique(out bool bUnique)
        {
            bUnique = !Support.Utils.IsValidID(LookupKey(false, true));
            return bUnique ? Save() : ID;
        }

        /// <summary>SaveUnique tried up to attempts times (a concurrent insert of the same key fails the first).</summary>
        public int SaveEntityUnique(int attempts, out bool bUnique)
        {
            bUnique = false;
            for (int i = 1; ; i++)
            {
                try
                {
                    return SaveUnique(out bUnique);
                }
                catch (DbException)
                {
                    if (i >= attempts)
                        throw;
                }
            }
        }

        /// <summary>Writes the selected columns to the row of ID; the number of rows written.</summary>
        public int Update(bool useTransaction, bool bySelected)
        {
            Connection.Open();
            List<string> columns = m_selected.Where(c => c != m_idColumn).ToList();
            string sql = string.Format("UPDATE [{0}] SET {1} WHERE [{2}] = @{2}", m_table,
                string.Join(", ", columns.Select(c => "[" + c + "] = @" + c)), m_idColumn);
            using (DbCommand command = NewCommand(sql, columns.Concat(new[] { m_idColumn })))
                return command.ExecuteNonQuery();
        }

        public int Delete(bool useTransaction)
        {
            Connection.Open();
            using (DbCommand command = NewCommand(string.Format("DELETE FROM [{0}] WHERE [{1}] = @{1}", m_table, m_idColumn), new[] { m_idColumn }))
                return command.ExecuteNonQuery();
        }
    }
}
