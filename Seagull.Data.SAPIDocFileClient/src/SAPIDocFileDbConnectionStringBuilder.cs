using System.Data.Common;

namespace Seagull.Data.SAPIDocFileClient
{
    /// <summary>
    /// Connection string of the SAP IDoc file client: the IDoc data file, the IDoc parser
    /// (definition) file, and which IDoc type and release to read from them.
    /// </summary>
    public class SAPIDocFileDbConnectionStringBuilder : DbConnectionStringBuilder
    {
        private const string IDocTypeKey = "idoctype";
        private const string IDocDefinitionNameKey = "idocdefinitionname";
        private const string IDocFilePathNameKey = "idocfilepathname";
        private const string ParserFilePathNameKey = "parserfilepathname";
        private const string ReleaseKey = "release";
        private const string TableNameKey = "tablename";
        private const string UseEmptyDataKey = "useemptydata";

        public SAPIDocFileDbConnectionStringBuilder()
        {
            ConnectionStringErrorCode = SAPIDocFileDbConnectionStringErrorCode.None;
        }

        public SAPIDocFileDbConnectionStringBuilder(string connectionString)
            : this()
        {
            ConnectionString = connectionString;
        }

        public SAPIDocFileDbConnectionStringErrorCode ConnectionStringErrorCode { get; private set; }

        public string IDocType
        {
            get { return GetString(IDocTypeKey); }
            set { this[IDocTypeKey] = value; }
        }

        public string IDocDefinitionName
        {
            get { return GetString(IDocDefinitionNameKey); }
            set { this[IDocDefinitionNameKey] = value; }
        }

        public string IDocFilePathName
        {
            get { return GetString(IDocFilePathNameKey); }
            set { this[IDocFilePathNameKey] = value; }
        }

        public string ParserFilePathName
        {
            get { return GetString(ParserFilePathNameKey); }
            set { this[ParserFilePathNameKey] = value; }
        }

        public string Release
        {
            get { return GetString(ReleaseKey); }
            set { this[ReleaseKey] = value; }
        }

        public string TableName
        {
            get { return GetString(TableNameKey); }
            set { this[TableNameKey] = value; }
        }

        /// <summary>An absent key or any text other than "true" reads as false.</summary>
        public bool UseEmptyData
        {
            get
            {
                bool value;
                return bool.TryParse(GetString(UseEmptyDataKey), out value) && value;
            }
            set { this[UseEmptyDataKey] = value.ToString(); }
        }

        /// <summary>
        /// Checks that both file paths are given; only the first problem found is reported in
        /// ConnectionStringErrorCode.
        /// </summary>
        public bool IsConnectionStringValid()
        {
            if (string.IsNullOrWhiteSpace(ConnectionString))
                ConnectionStringErrorCode = SAPIDocFileDbConnectionStringErrorCode.ConnectionStringEmpty;
            else if (string.IsNullOrWhiteSpace(IDocFilePathName))
                ConnectionStringErrorCode = SAPIDocFileDbConnectionStringErrorCode.IDocFilePathNameMissing;
            else if (string.IsNullOrWhiteSpace(ParserFilePathName))
                ConnectionStringErrorCode = SAPIDocFileDbConnectionStringErrorCode.ParserFilePathNameMissing;
            else
                ConnectionStringErrorCode = SAPIDocFileDbConnectionStringErrorCode.None;

            return ConnectionStringErrorCode == SAPIDocFileDbConnectionStringErrorCode.None;
        }

        private string GetString(string key)
        {
            return ContainsKey(key) ? this[key] as string : string.Empty;
        }

        public enum SAPIDocFileDbConnectionStringErrorCode
        {
            None,
            Unknown,
            ConnectionStringEmpty,
            IDocFilePathNameMissing,
            ParserFilePathNameMissing,
            GroupChangeSegmentNameMissing,
        }
    }
}
