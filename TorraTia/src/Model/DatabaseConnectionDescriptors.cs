using Seagull.Data.TextFileClient;
using Seagull.Framework.Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using DataAccInt = TorraTia.Interfaces;
using DataAcc = TorraTia.DataAccess;
using DataAccUt = TorraTia.Utility;
using Core = Seagull.Data.Core;
using Data = Seagull.Data;

namespace TorraTia.Model
{
    /// <summary>
    /// A native connection descriptor has its own provider, connection string and syntax helper
    /// </summary>
    public class ConnectionDescriptorBase : DataAccInt.IDatabaseConnectionDescriptor
    {
        protected string _connectionString;

        public string Name
        {
            get;
            set;
        }

        public virtual Core.ConnectionType DbConnectionType { get; set; }
        public virtual string ConnectionString {get;set;}

        public virtual int ConnectionTimeout { get; set; }
         
        public virtual string DataSource {get;set;}
        public virtual string DatabaseName {get;set;}
        /// <summary>
        /// Returns null when there is no schema provider or element factory, and returns a blank
        /// name unchanged. Otherwise the name goes through a table descriptor, so a dotted
        /// qualified name is quoted one part at a time.
        /// </summary>
        public virtual string QuotedDatabaseName
        {
            get 
            {
                if (SchemaProvider == null ||
                    SchemaProvider.ElementFactory == null) return null;

                if (String.IsNullOrWhiteSpace(DatabaseName))
                {
                    return DatabaseName;
                }
                // DatabaseName could be fully qualified or just the database name
                var table = SchemaProvider.ElementFactory.CreateTableDescriptor(DatabaseName);
                return table.QuotedEscapedFullName;
            }
        }
        public virtual string UserName { get; set; }
        public virtual string Password { get; set; }
        public virtual bool SaveUserNamePassword { get; set; }
        public virtual bool WindowsLogon { get; set; }
        /// <summary>
        /// Stored only as the inverse of WindowsLogon, so setting either property sets the other.
        /// </summary>
        public virtual bool StandardLogon
        {
            get
            {
                return !WindowsLogon;
            }
            set 
            {
                WindowsLogon = !value;
            }
        }

        public bool IsShared { get; set; }
        public virtual DbConnectionStringBuilder Builder { get; protected set; }
        
        /// <summary>
        /// Gets the provider factory.
        /// </summary>
        /// <value>
        /// The provider factory.
        /// </value>
        public DbProviderFactory ProviderFactory
        {
            get
            {
                if (SchemaProvider == null) return null;
                return SchemaProvider.ProviderFactory;
            }
        }

        /// <summary>
        /// Gets the connection.
        /// </summary>
        /// <value>
        /// The connection.
        /// </value>
        public DbConnection Connection { get; protected set; }

        /// <summary>
        /// Gets the schema provider.
        /// </summary>
        /// <value>
        /// The schema provider.
        /// </value>
        public DataAccInt.IDbSchemaProvider SchemaProvider { get; protected set; }

        /// <summary>
        /// Gets the syntax helper.
        /// </summary>
        /// <value>
        /// The syntax helper.
        /// </value>
        public DataAccInt.ISyntaxHelper SyntaxHelper
        {
            get
            {
                if (SchemaProvider == null) return null;
                return SchemaProvider.SyntaxHelper;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [supports dynamic refresh].
        /// </summary>
        /// <value>
        /// <c>true</c> if [supports dynamic refresh]; otherwise, <c>false</c>.
        /// </value>
        public bool SupportsDynamicRefresh
        {
            get
            {
                return _supportsDynamicRefresh;
            }
            set
            {
                _supportsDynamicRefresh = value;
            }
        } protected bool _supportsDynamicRefresh = true;

        /// <summary>
        /// Gets or sets a value indicating whether [supports types schema].
        /// </summary>
        /// <value>
        /// <c>true</c> if [supports types schema]; otherwise, <c>false</c>.
        /// </value>
        public bool SupportsTypesSchema
        {
            get
            {
                return _supportsTypesSchema;
            }
            set
            {
                _supportsTypesSchema = value;
            }
        } protected bool _supportsTypesSchema = true;


        /// <summary>
        /// Gets or sets the last known schema.
        /// </summary>
        /// <value>
        /// The last known schema.
        /// </value>
        public List<Data.ClientBase.FieldData> LastKnownSchema { get; set; }

        public virtual bool CaseSensitiveQuery { get; set; }

        public ConnectionDescriptorBase(Core.ConnectionType connectionType)
        {
            DbConnectionType = connectionType;
            // Every new descriptor gets the internal name built from 1; a different name has to be
            // set afterwards.
            Name = DataAccUt.DatabaseConfigurationHelper.CreateInternalConnectionName(1);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }

            if (!(obj is DataAccInt.IDatabaseConnectionDescriptor))
            {
                return false;
            }

            return Equals(obj as DataAccInt.IDatabaseConnectionDescriptor);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Consistent with Equals, which always compares ConnectionString; an empty string
            // falls back to identity hashing.
            if (!string.IsNullOrEmpty(ConnectionString))
            {
                return ConnectionString.GetHashCode();
            }

            return base.GetHashCode();
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
        /// </returns>
        public virtual bool Equals(DataAccInt.IDatabaseConnectionDescriptor other)
        {
            // other is not checked for null; the object overload filters null out before calling
            // here.
            if (DbConnectionType != other.DbConnectionType)
            {
                return false;
            }

            if (IsShared != other.IsShared)
            {
                return false;
            }

            // Names are compared only for shared connections; private descriptors with the same
            // type and connection string are equal even when their names differ.
            if (IsShared && Name != other.Name)
            {
                return false;
            }

            return ConnectionString == other.ConnectionString;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public virtual void Initialize() { }

        /// <summary>
        /// Creates the connection.
        /// </summary>
        public virtual DbConnection CreateConnection() { return null; }

        /// <summary>
        /// Gets the string value.
        /// </summary>
        /// <param name="key">The key.</param>
        protected virtual string GetStringValue(string key)
        {
            if (Builder == null || string.IsNullOrWhiteSpace(key))
            {
                // Returns an empty string when there is no builder, the key is blank, or the key
                // is missing. A non-string value also comes back as null.
                return string.Empty;
            }

            if (Builder.ContainsKey(key))
            {
                return Builder[key] as string;
            }

            return string.Empty;
        }

        /// <summary>
        /// Copies the connection information information from another descriptor.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        public virtual void CopyConnectionInfoFrom(DataAccInt.IDatabaseConnectionDescriptor descriptor)
        {
            ConnectionString = descriptor.ConnectionString;
        }
    }

    /// <summary>
    /// A text file connection descriptor has its own provider, connection string and syntax helper
    /// </summary>
    public class TextFileConnectionDescriptor : ConnectionDescriptorBase, DataAccInt.ITextFileConnectionDescriptor
    {
        private static Log _logger = new Log();

        public string PathName
        {
            get
            {
                return TextBuilder.PathName;
            }
            set
            {
                TextBuilder.PathName = value;
            }
        }

        public int CodePage
        {
            get
            {
                return TextBuilder.CodePage;
            }
            set
            {
                TextBuilder.CodePage = value;
            }
        }

        public Encoding Encoder
        {
            get
            {
                return TextBuilder.Encoder;
            }
            set
            {
                TextBuilder.Encoder = value;
            }
        }

        public DelimitationType Delimitation
        {
            get
            {
                return TextBuilder.Delimitation;
            }
            set
            {
                TextBuilder.Delimitation = value;
            }
        }

        public char Separator
        {
            get
            {
                return TextBuilder.Delimiter;
            }
            set
            {
                TextBuilder.Delimiter = value;
            }
        }

        /// <summary>
        /// '\0' means no delimiter and maps to null both ways. A value longer than one character
        /// fails char.TryParse and leaves the delimiter unchanged.
        /// </summary>
        public string SeparatorString
        {
            get 
            {
                if (Separator == '\0')
                {
                    return null;
                }

                return Separator.ToString();
            }

            set 
            {
                if (string.IsNullOrEmpty(value))
                {
                    TextBuilder.Delimiter = '\0';
                    return;
                }

                char c = '\0';
                if (char.TryParse(value, out c))
                {
                    TextBuilder.Delimiter = c;
                    return;
                }

                _logger.Assert("cannot parse delimiter");
            }
        }

        public bool FirstRecordIsHeader
        {
            get
            {
                return TextBuilder.FirstRecordIsHeader;
            }
            set
            {
                TextBuilder.FirstRecordIsHeader = value;
            }
        }

        public int FieldCount
        {
            get 
            {
                return TextBuilder.FieldCount;
            }
            set 
            {
                TextBuilder.FieldCount = value;
            }
        }

        public int DetectedFieldCount { get; set; }

        public List<int> FieldWidth
        {
            get 
            {
                return TextBuilder.FieldWidth;
            }
            set
            {
                TextBuilder.FieldWidth = value;
            }
        }

        /// <summary>
        /// Kept separately from ConnectionString and passed to both the schema provider's client
        /// factory and CreateConnection.
        /// </summary>
        public string ProviderParametersString
        {
            get
            {
                return _textProviderParameters.ConnectionString;
            }
            set
            {
                if (_textProviderParameters.ConnectionString == value)
                {
                    return;
                }
                _textProviderParameters.ConnectionString = value;
            }
        } TextFileProviderParametersStringBuilder _textProviderParameters;

        public override string ConnectionString
        {
            get
            {
                return TextBuilder.ConnectionString;
            }
            set
            {
                // Guards the setter, which the base class can call while Builder is still unset;
                // the getter has no such guard.
                if (TextBuilder == null)
                {
                    return;
                }

                if (TextBuilder.ConnectionString == value)
                {
                    return;
                }

                TextBuilder.ConnectionString = value;
            }
        }

        public override string DatabaseName
        {
            get
            {
                // An explicit name wins; otherwise the file name is used, for example
                // "C:\\data\\parts.csv" gives "parts".
                if (!string.IsNullOrWhiteSpace(base.DatabaseName))
                {
                    return base.DatabaseName;
                }

                if (string.IsNullOrWhiteSpace(PathName))
                {
                    return string.Empty;
                }
                else
                {
                    return Path.GetFileNameWithoutExtension(PathName);
                }
            }
            set { base.DatabaseName = value; }
        }

        public override bool CaseSensitiveQuery
        {
            get
            {
                return _textProviderParameters.CaseSensitiveQuery;
            }
            set
            {
                _textProviderParameters.CaseSensitiveQuery = value;
            }
        }

        private TextFileDbConnectionStringBuilder TextBuilder
        {
            get
            {
                return Builder as TextFileDbConnectionStringBuilder;
            }
        }

        public TextFileConnectionDescriptor(string connectionString, string providerParameters)
            : base(Core.ConnectionType.Text)
        {
            // Builder must be set first because the property setters and ConnectionString read
            // through TextBuilder.
            SupportsTypesSchema = false;
            Builder = new TextFileDbConnectionStringBuilder(connectionString);
            _textProviderParameters = new TextFileProviderParametersStringBuilder(providerParameters);
            SchemaProvider = new TorraTia.DataAccess.DbSchemaProviderTextFile(new TextFileClientFactory(providerParameters), new Model.DescriptorFactory(new DataAcc.DefaultSyntaxHelper(Core.ConnectionType.Text, "")));
        }

        public override DbConnection CreateConnection()
        {
            // LastKnownSchema is passed so the text connection can use the recorded column types.
            return new TextFileDbConnection(ConnectionString, ProviderParametersString, LastKnownSchema);
        }

        public override void CopyConnectionInfoFrom(DataAccInt.IDatabaseConnectionDescriptor descriptor)
        {
            base.CopyConnectionInfoFrom(descriptor);

            var desc = descriptor as DataAccInt.ITextFileConnectionDescriptor;
            if (desc != null)
            {
                // The base copy takes only the connection string; text file parameters are copied
                // only when the source is also a text descriptor.
                ProviderParametersString = desc.ProviderParametersString;
            }
        }

        /// <summary>
        /// Try to update any types that changed LKS
        /// </summary>
        /// <param name="table">The table.</param>
        /// <returns>bool if any types changed, false if it was current</returns>
        public bool UpdateFieldSchema(TableDescriptor table)
        {
            // nothing to do
            if (LastKnownSchema == null) return false;
            // A null LastKnownSchema returns false quietly, but a null table asserts, because it
            // means a caller error.
            if (table == null ||
                table.Columns == null)
            {
                _logger.Assert("null table or columns");
                return false;
            }

            // change flag
            bool changed = false;
            foreach (var column in table.Columns)
            {
                // try matching the same name
                var currentMatch = LastKnownSchema.FirstOrDefault((field) =>
                {
                    return field.Name == column.QuotedEscapedParentChildName;
                });
                // try checking a table-prefix
                if (currentMatch == null)
                {
                    currentMatch = LastKnownSchema.FirstOrDefault((field) =>
                    {
                        return field.Name == column.QuotedEscapedRecordSetParentedName;
                    });
                }
                // found it
                if (currentMatch != null && 
                    !String.IsNullOrWhiteSpace(column.DotNetType))
                {
                    // Type.GetType returns null for a name it cannot resolve, so DotNetType must
                    // be a resolvable type name.
                    var newType = Type.GetType(column.DotNetType).Name;
                    if (currentMatch.ShortTypeName != newType)
                    {
                        changed = true;
                        currentMatch.ShortTypeName = newType;
                    }
                }
            }
            return changed;
        }
    }
}
