#region Using

using System;
using System.Data;
using System.Data.Common;
using System.Runtime.InteropServices;
#endregion

namespace Seagull.Data.ClientBase
{
    /// <summary>
    /// Abstract class that implements a <see cref="DbDataReader"/> in terms of
    /// common behavior of much of its internal API.
    /// </summary>
    // ReSharper disable InconsistentNaming
    public abstract class ClientDbDataReader : DbDataReader
    // ReSharper restore InconsistentNaming
    {
        #region Fields

        /// <summary>
        /// Internal column name item.
        /// </summary>
        protected static readonly string ColumnName = "ColumnName";

        /// <summary>
        /// Internal empty string definition
        /// </summary>
        protected static readonly string EmptyString = "";

        #endregion


        #region Public Properties
        /// <summary>
        /// The depth of nesting for the current row.
        /// </summary>
        /// <value></value>
        /// <returns>Zero, as nesting isn't supported.</returns>
        public override int Depth
        {
            get
            {
                return 0;
            }
        }
        
        /// <summary>
        /// When in a SQL statement, records affected.
        /// </summary>
        /// <value></value>
        /// <returns>0, as updates aren't supported.</returns>
        public override int RecordsAffected
        {
            get
            {
                return 0;
            }
        }
        /// <summary>
        /// The visible field count is the count of fields displayed to a user.
        /// </summary>
        /// <value>The number of fields.</value>
        public override int VisibleFieldCount
        {
            // Every field counts as visible, since there are no hidden columns.
            get { return FieldCount; }
        }
        /// <summary>
        /// Indexer property to return the field at the specified index.
        /// </summary>
        /// <param name="ordinal">Ordinal</param>
        /// <returns>Value in object type form.</returns>
        /// <exception cref="IndexOutOfRangeException">Ordinal out of range</exception>
        // ReSharper disable once InconsistentNaming
        public override object this[int ordinal]
        {
            get
            {
                // The range check is against FieldCount here, while GetFieldType and GetName check
                // against the schema's row count.
                if (ordinal < 0 || ordinal >= FieldCount)
                {
                    throw new IndexOutOfRangeException();
                }
                string holder = GetString(ordinal);
                if (string.IsNullOrEmpty(holder))
                {
                    // An empty string is returned as null, so empty and missing values read the
                    // same through this indexer.
                    return null;
                }
                return holder;
            }
        }

        /// <summary>
        /// Indexer property to return the column by name.
        /// </summary>
        /// <param name="name">The column name whose value is sought.</param>
        /// <returns>Value of property.</returns>
        /// <exception cref="IndexOutOfRangeException">If the column name doesn't exist.</exception>
        // ReSharper disable once InconsistentNaming
        public override object this[string name]
        {
            get
            {
                int index = GetColumnIndex(name);
                if (index == -1)
                {
                    throw new IndexOutOfRangeException();
                }
                return this[index];
            }
        }
        #endregion

        #region DbDataReader Method Implementations

        /// <summary>
        /// Return the type of the field at the ordinal index.
        /// </summary>
        /// <param name="ordinal">Index in list of fields, zero
        /// offset.</param>
        /// <returns>Type of the field.</returns>
        public override Type GetFieldType(int ordinal)
        {
            DataTable schemaTable = GetSchemaTable();
            if (schemaTable == null)
            {
                // A reader with no schema cannot report field types, so this throws rather than
                // guess.
                throw new InvalidProgramException();
            }
            if (ordinal < 0 || ordinal >= schemaTable.Rows.Count)
            {
                // An out-of-range ordinal throws InvalidCastException rather than
                // IndexOutOfRangeException, so the typed getters throw one exception type for any
                // bad field.
                throw new System.InvalidCastException();
            }
            // The cast throws if the schema's DataType entry is not a Type.
            return (Type)schemaTable.Rows[ordinal]["DataType"];
        }

        /// <summary>
        /// Return the Boolean requested at the ordinal index.
        /// </summary>
        /// <param name="ordinal">Index in list of fields, zero
        /// offset.</param>
        /// <exception cref="InvalidCastException">If field isn't a Boolean</exception>
        /// <returns>Data value returned.</returns>
        public override bool GetBoolean(int ordinal)
        {
            // Unlike the other typed getters, only null gives the default; an empty string reaches
            // bool.Parse and throws FormatException.
            string holder = GetStringAndTestType(ordinal, Type.GetType("System.Boolean"));
            if (holder == null)
            {
                return false;
            }
            // bool.Parse takes "True" or "False" in any case, with surrounding spaces; other text
            // throws FormatException.
            return bool.Parse(holder);
        }

        /// <summary>
        /// Return the byte requested at the ordinal index.
        /// </summary>
        /// <param name="ordinal">Index in list of fields, zero
        /// offset.</param>
        /// <exception cref="IndexOutOfRangeException">If index is out of bounds</exception>
        /// <returns>Data value returned.</returns>
        public override byte GetByte(int ordinal)
        {
            // The field type is not checked, so any field can be read as a byte.
            var holder = GetString(ordinal);
            if (string.IsNullOrEmpty(holder))
            {
                return 0;
            }
            // Only the first character is used, cut to its low 8 bits; "A" gives 65, and a char
            // above 255 loses its high byte.
            return (byte)holder[0];
        }

        /// <summary>
        /// Return count of bytes read from the specified database type at the specified
        /// ordinal index into the supplied buffer.
        /// </summary>
        /// <param name="ordinal">Index in list of fields, zero
        /// offset.</param>
        /// <param name="dataOffset">Zero-based index in "string", field at "ordinal" index, to start retrieving bytes.</param>
        /// <param name="buffer">Output buffer for retrieved bytes.</param>
        /// <param name="bufferOffset">Zero-based index in output array to put bytes.</param>
        /// <param name="length">Length, in bytes, of buffer</param>
        /// <returns>Actual length of database bytes retrieved.</returns>
        public override long GetBytes(int ordinal, long dataOffset,
            byte[] buffer, int bufferOffset, int length)
        {
            var holder = GetString(ordinal);
            if (string.IsNullOrEmpty(holder))
            {
                return 0;
            }
            // The cast to int drops the high bits of offsets past int.MaxValue.
            var startIndex = (int) dataOffset;
            // Copies at most what remains after the offset; e.g. "hello" with offset 3 and length
            // 10 gives 2, and an offset past the end gives 0.
            var outputLength = Math.Max(0, Math.Min(holder.Length - startIndex, length));
            for (var outputIndex = 0; outputIndex < outputLength; outputIndex++)
            {
                // Each char is cut to its low byte, so text outside the 0 to 255 range is not
                // kept.
                buffer[outputIndex + bufferOffset] = (byte)holder[outputIndex + startIndex];
            }
            return outputLength;
        }

        /// <summary>
        /// Return the character at the specified ordinal index.
        /// </summary>
        /// <param name="ordinal">Index in list of fields, zero
        /// offset.</param>
        /// <returns>Data value returned.</returns>
        public override char GetChar(int ordinal)
        {
            string holder = GetString(ordinal);
            if (string.IsNullOrEmpty(holder))
            {
                return '\0';
            }
            // The field type is not checked; only the first character is returned.
            return holder[0];
        }
        
        /// <summary>
        /// Copies a stream of chars from a specified ordinal into a character array, given
        /// a specified offset into that array, and a specified data set offset and
        /// length.
        /// </summary>
        /// <param name="ordinal">0-based ordinal of the QueryResult field to look in.</param>
        /// <param name="dataOffset">offset into the data field to start reading from</param>
        /// <param name="buffer">the buffer to copy values into</param>
        /// <param name="bufferOffset">the offset in the buffer to start copying data into</param>
        /// <param name="length">how many <see cref="Char" />s to copy from the input
        /// field</param>
        /// <returns>number of <see cref="Char" />s populated into input buffer</returns>
        public override long GetChars(int ordinal, long dataOffset, char[] buffer,
            int bufferOffset, int length)
        {
            string holder = GetString(ordinal);
            if (string.IsNullOrEmpty(holder))
            {
                return 0L;
            }
            var startIndex = (int)dataOffset;
            // Same bound as GetBytes; the buffer must have room for bufferOffset plus the returned
            // count.
            var outputLength = Math.Max(0, Math.Min(holder.Length - startIndex, length));
            for (var outputIndex = 0; outputIndex < outputLength; outputIndex++)
            {
                buffer[outputIndex + bufferOffset] = holder[outputIndex + startIndex];
            }
            return outputLength;
        }

        /// <summary>
        /// Returns the name of the back-end data type denoted by the input ordinal.
        /// </summary>
        /// <param name="ordinal">The 0-based ordinal of a QueryResult field</param>
        /// <returns>name back-end data type denoted by the input ordinal.</returns>
        public override string GetDataTypeName(int ordinal)
        {
            var systemType = GetFieldType(ordinal);
            // The short .NET type name, e.g. "Int32", is reported rather than a name from the
            // store.
            return systemType.Name;
        }

        /// <summary>
        /// Return the DateTime requested at the ordinal index.
        /// </summary>
        /// <param name="ordinal">Index in list of fields, zero
        /// offset.</param>
        /// <returns>Data value returned returned.</returns>
        /// <exception cref="InvalidCastException"></exception>
        public override DateTime GetDateTime(int ordinal)
        {
            var holder = GetStringAndTestType(ordinal, Type.GetType("System.DateTime"));
            if (string.IsNullOrEmpty(holder))
            {
                // An empty or null value gives DateTime's default instead of throwing.
                return new DateTime();
            }
            try
            {
                // Parsing uses the current culture, so the same text can read differently across
                // locales.
                return DateTime.Parse(holder);
            }
            catch (Exception e)
            {
                // Parse errors come back as InvalidCastException, as the DbDataReader getters are
                // expected to throw.
                throw new InvalidCastException(e.Message);
            }
        }

        /// <summary>
        /// Return the decimal requested at the ordinal index.
        /// </summary>
        /// <param name="ordinal">Index in list of fields, zero
        /// offset.</param>
        /// <returns>Data value returned returned.</returns>
        /// <exception cref="InvalidCastException"></exception>
        public override decimal GetDecimal(int ordinal)
        {
            var holder = GetStringAndTestType(ordinal, Type.GetType("System.Decimal"));
            if (string.IsNullOrEmpty(holder))
            {
                return new Decimal(0);
            }
            try
            {
                // Parsed with the current culture's decimal separator.
                return Decimal.Parse(holder);
            }
            catch (Exception e)
            {
                throw new InvalidCastException(e.Message);
            }
        }

        /// <summary>
        /// Return the double requested at the ordinal index.
        /// </summary>
        /// <param name="ordinal">Index in list of fields, zero
        /// offset.</param>
        /// <returns>Data value returned returned.</returns>
        /// <exception cref="InvalidCastException"></exception>
        public override double GetDouble(int ordinal)
        {
            var holder = GetStringAndTestType(ordinal, Type.GetType("System.Double"));
            if (string.IsNullOrEmpty(holder))
            {
                return 0.0;
            }
            try
            {
                // Parsed with the current culture; overflow and bad format both become
                // InvalidCastException.
                return Double.Parse(holder);
            }
            catch (Exception e)
            {
                throw new InvalidCastException(e.Message);
            }
        }

        /// <summary>
        /// Return the float requested at the ordinal index.
        /// </summary>
        /// <param name="ordinal">Index in list of fields, zero
        /// offset.</param>
        /// <returns>Data value returned returned.</returns>
        /// <exception cref="InvalidCastException"></exception>
        // ReSharper disable once InconsistentNaming
        public override float GetFloat(int ordinal)
        {
            var holder = GetStringAndTestType(ordinal, Type.GetType("System.Single"));
            if (string.IsNullOrEmpty(holder))
            {
                return 0F;
            }
            try
            {
                return float.Parse(holder);
            }
            catch (Exception e)
            {
                throw new InvalidCastException(e.Message);
            }
        }
        
        /// <summary>
        /// Return the GUID requested at the ordinal index.
        /// </summary>
        /// <param name="ordinal">Index in list of fields, zero
        /// offset.</param>
        /// <returns>Data value returned returned.</returns>
        /// <exception cref="InvalidCastException"></exception>
        public override Guid GetGuid(int ordinal)
        {
            string holder = GetStringAndTestType(ordinal, Type.GetType("System.Guid"));
            if (string.IsNullOrEmpty(holder))
            {
                return new Guid();
            }
            try
            {
                // Guid.Parse takes the standard text formats; anything else becomes
                // InvalidCastException.
                return Guid.Parse(holder);
            }
            catch (Exception e)
            {
                throw new InvalidCastException(e.Message);
            }
            
        }
        
        /// <summary>
        /// Return the short requested at the ordinal index.
        /// </summary>
        /// <param name="ordinal">Index in list of fields, zero
        /// offset.</param>
        /// <returns>Data value returned returned.</returns>
        /// <exception cref="InvalidCastException"></exception>
        public override short GetInt16(int ordinal)
        {
            var holder = GetStringAndTestType(ordinal, Type.GetType("System.Int16"));
            if (string.IsNullOrEmpty(holder))
            {
                return 0;
            }
            try
            {
                // Out-of-range values such as "40000" throw OverflowException, which comes back as
                // InvalidCastException.
                return Int16.Parse(holder);
            }
            catch (Exception e)
            {
                throw new InvalidCastException(e.Message);
            }
        }

        /// <summary>
        /// Return the int requested at the ordinal index.
        /// </summary>
        /// <param name="ordinal">Index in list of fields, zero
        /// offset.</param>
        /// <returns>Data value returned returned.</returns>
        /// <exception cref="InvalidCastException"></exception>
        public override int GetInt32(int ordinal)
        {
            var holder = GetStringAndTestType(ordinal, Type.GetType("System.Int32"));
            if (string.IsNullOrEmpty(holder))
            {
                return 0;
            }
            try
            {
                return Int32.Parse(holder);
            }
            catch (Exception e)
            {
                throw new InvalidCastException(e.Message);
            }
        }

        /// <summary>
        /// Return the long requested at the ordinal index.
        /// </summary>
        /// <param name="ordinal">Index in list of fields, zero
        /// offset.</param>
        /// <returns>Data value returned returned.</returns>
        /// <exception cref="InvalidCastException"></exception>
        public override long GetInt64(int ordinal)
        {
            var holder = GetStringAndTestType(ordinal, Type.GetType("System.Int64"));
            if (string.IsNullOrEmpty(holder))
            {
                return 0L;
            }
            try
            {
                return Int64.Parse(holder);
            }
            catch (Exception e)
            {
                throw new InvalidCastException(e.Message);
            }
        }

        /// <summary>
        /// Return the field name requested at the ordinal index.
        /// </summary>
        /// <param name="ordinal">Index in list of fields, zero
        /// offset.</param>
        /// <returns>
        /// Data value returned.  Will return empty string if ordinal doesn't
        /// match an existing field in this record.
        /// </returns>
        public override string GetName(int ordinal)
        {
            var schemaTable = GetSchemaTable();
            if (schemaTable == null)
            {
                return EmptyString;
            }
            if (ordinal < 0 || ordinal >= schemaTable.Rows.Count)
            {
                return EmptyString;
            }
            // The name comes from the schema's "ColumnName" column by position.
            return schemaTable.Rows[ordinal][ColumnName].ToString();
        }

        /// <summary>
        /// Given the field name, get the integer ordinal from the current row.
        /// </summary>
        /// <param name="name">The name to search for.</param>
        /// <returns>The integer equivalent of the name specified.</returns>
        /// <exception cref="IndexOutOfRangeException">If the wrong field name is specified.</exception>
        public override int GetOrdinal(string name)
        {
            var holder = GetColumnIndex(name);
            if (holder < 0)
            {
                // An unknown name throws, as the DbDataReader contract expects, rather than
                // returning -1.
                throw new IndexOutOfRangeException();
            }
            return holder;
        }

        /// <summary>
        /// Return the string requested at the ordinal index.
        /// </summary>
        /// <param name="ordinal">Index in list of fields, zero
        /// offset.</param>
        /// <returns>Data value returned.  Will return null if the value
        /// cannot be retrieved.</returns>
        public override object GetValue(int ordinal)
        {
            try
            {
                // No type check is made; every value comes back as the string from GetString, and
                // any failure gives null.
                return GetString(ordinal);
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region Non-interface methods

        /// <summary>
        /// Indexed based retrieval of the Nth field, zero offset.
        /// </summary>
        /// <param name="ordinal">Column desired, offset based.</param>
        /// <returns>Value of field as string, if field exists at this index.  If value is empty, returns
        /// null.  If column does not exist, returns sub-class specific failure value, most likely null string.</returns>
        public abstract override String GetString(int ordinal);
        
        /// <summary>
        /// Given the Name of a column, return its index.
        /// </summary>
        /// <param name="name">Name of column, possibly matching "CaseSensitive" setting
        /// of parent data table.</param>
        /// <returns>Offset index into results "row" or -1, when name doesn't exist.</returns>
        protected int GetColumnIndex(string name)
        {
            var schemaTable = GetSchemaTable();
            if (schemaTable == null)
            {
                return -1;
            }
            for (int i = 0; i < schemaTable.Rows.Count; i++)
            {
                // The match is exact and case-sensitive, whatever the table's CaseSensitive
                // setting.
                if (schemaTable.Rows[i][ColumnName].ToString() == name)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Get the item at the given ordinal as a string, but only
        /// if the underlying field is of the tested type.  Otherwise,
        /// throw an InvalidCastException.
        /// </summary>
        /// <param name="ordinal">Column desired, offset based.</param>
        /// <param name="testType">Type object we're testing against.</param>
        /// <returns>string holder, must not be null to be valid.</returns>
        protected string GetStringAndTestType(int ordinal, Type testType)
        {
            if (GetFieldType(ordinal) != testType)
            {
                // The declared type must match exactly; e.g. GetInt64 on an Int32 field throws
                // rather than widening.
                throw new InvalidCastException();
            }
            return GetString(ordinal);
        }
        #endregion
    }
}
