namespace BarTender.Services.Integrations.Actions
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <summary>
    ///     Allows users to specify where data should be saved.
    /// </summary>
    [Serializable]
    public class RecordSetData
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="RecordSetData" /> class.
        /// </summary>
        public RecordSetData()
        {
            // FileTarget has to exist before FileName is touched, because FileName reads and
            // writes FileTarget.Path directly.
            this.FileTarget = new FileTarget();
        }

        /// <summary>
        ///     Indicates the name of the record.
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        public string Name { get; set; }

        /// <summary>
        ///     Indicates where the data should be saved.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(RecordSetType.TextFile)]
        public RecordSetType Type { get; set; }

        /// <summary>
        ///     Indicates whether or not to add a record if there is no record with the given name found or not. A value of TRUE
        ///     indicates to add one, while FALSE indicates otherwise.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool AddIfNone { get; set; }

        /// <summary>
        ///     Determines whether to serialize the AddIfNone response.
        /// </summary>
        /// <returns>True indicates to serialize the data, false indicates otherwise.</returns>
        public bool ShouldSerializeAddIfNone()
        {
            // Text-file options are written only when Type is TextFile. For other source types
            // they are dropped on save and come back as their defaults.
            return this.Type == RecordSetType.TextFile;
        }

        /// <summary>
        ///     Indicates the field delimiter character used to when creating a new data record.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(DelimitationType.MixedQuoteAndComma)]
        public DelimitationType Delimitation { get; set; }

        /// <summary>
        ///     Determines whether to serialize the Delimitation response.
        /// </summary>
        /// <returns>True indicates to serialize the data, false indicates otherwise.</returns>
        public bool ShouldSerializeDelimitation()
        {
            return this.Type == RecordSetType.TextFile;
        }

        /// <summary>
        ///     Indicates the character used to initiate a custom field delimiter.
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        public string FieldDelimiter { get; set; }

        /// <summary>
        ///     Determines whether to serialize the FieldDelimiter response.
        /// </summary>
        /// <returns>True indicates to serialize the data, false indicates otherwise.</returns>
        public bool ShouldSerializeFieldDelimiter()
        {
            return this.Type == RecordSetType.TextFile;
        }

        /// <summary>
        ///     The name of the file in which data should be saved.
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        public string FileName
        {
            get
            {
                // This is only a view onto FileTarget.Path. It throws if FileTarget has been set
                // to null.
                return this.FileTarget.Path;
            }

            set
            {
                // Setting FileName changes the shared FileTarget, so a value read from a FileName
                // attribute ends up in FileTarget.Path.
                this.FileTarget.Path = value;
            }
        }

        /// <summary>
        ///     Determines whether to serialize the FileName response.
        /// </summary>
        /// <returns>True indicates to serialize the data, false indicates otherwise.</returns>
        public bool ShouldSerializeFileName()
        {
            // FileName is never written, so the path is saved only through the FileTarget element.
            // An old FileName attribute can still be read.
            return false;
        }

        /// <summary>
        ///     File target.
        /// </summary>
        [XmlElement]
        public FileTarget FileTarget { get; set; }

        /// <summary>
        ///     Determines whether to serialize the FileTarget response.
        /// </summary>
        /// <returns>True indicates to serialize the data, false indicates otherwise.</returns>
        public bool ShouldSerializeFileTarget()
        {
            // SAPIDoc sources also keep a file target, but they do not keep the other text-file
            // options.
            return this.Type == RecordSetType.TextFile || this.Type == RecordSetType.SAPIDoc;
        }

        /// <summary>
        ///     Number of fields in each database record.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(0)]
        public int NumberOfFields { get; set; }

        /// <summary>
        ///     Determines whether to serialize the NumberOfFields response.
        /// </summary>
        /// <returns>True indicates to serialize the data, false indicates otherwise.</returns>
        public bool ShouldSerializeNumberOfFields()
        {
            return this.Type == RecordSetType.TextFile;
        }

        /// <summary>
        ///     Indicates whether or not to use the field names from the first record as field names in other records. A value of
        ///     TRUE indicates to use them, while FALSE indicates otherwise.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool UseFieldNamesFromFirstRecord { get; set; }

        /// <summary>
        ///     Determines whether to serialize the UseFieldNamesFromFirstRecord response.
        /// </summary>
        /// <returns>True indicates to serialize the data, false indicates otherwise.</returns>
        public bool ShouldSerializeUseFieldNamesFromFirstRecord()
        {
            return this.Type == RecordSetType.TextFile;
        }

        /// <summary>
        ///     User name that should be used when connecting to the data source.
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        public string UserId { get; set; }

        /// <summary>
        ///     Determines whether to serialize the UserId response.
        /// </summary>
        /// <returns>True indicates to serialize the data, false indicates otherwise.</returns>
        public bool ShouldSerializeUserId()
        {
            // Connection credentials are written only for OLEDB and ODBC sources, and are dropped
            // for every other Type.
            return this.Type == RecordSetType.OLEDB || this.Type == RecordSetType.ODBC;
        }

        /// <summary>
        ///     Password that should be used when connecting to the database.
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        public string Password { get; set; }

        /// <summary>
        ///     Determines whether to serialize the Password response.
        /// </summary>
        /// <returns>True indicates to serialize the data, false indicates otherwise.</returns>
        public bool ShouldSerializePassword()
        {
            // The password is stored in the XML attribute exactly as held in memory, and only for
            // OLEDB and ODBC sources.
            return this.Type == RecordSetType.OLEDB || this.Type == RecordSetType.ODBC;
        }

        /// <summary>
        ///     Indicates the SQL statement that will be used to retrieve database records.
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        public string SQLStatement { get; set; }

        /// <summary>
        ///     Determines whether to serialize the SQLStatement response.
        /// </summary>
        /// <returns>True indicates to serialize the data, false indicates otherwise.</returns>
        public bool ShouldSerializeSQLStatement()
        {
            // The SQL statement applies only to OLEDB and ODBC sources, and is dropped for every
            // other Type.
            return this.Type == RecordSetType.OLEDB || this.Type == RecordSetType.ODBC;
        }

        /// <summary>
        ///     Indicates the variable name.
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        public string DataSourceVariableName { get; set; }

        /// <summary>
        ///     Determines whether to serialize the DataSourceVariableName response.
        /// </summary>
        /// <returns>True indicates to serialize the data, false indicates otherwise.</returns>
        public bool ShouldSerializeDataSourceVariableName()
        {
            // The variable name is kept only when the data comes from a run-time variable.
            return this.Type == RecordSetType.VariableName;
        }
    }
}
