/*
 * Describes a data source that reads SAP IDoc files. Connection settings live in Builder; the
 * master segment name, used fields and case sensitivity live in a separate provider-parameters
 * builder. The schema provider is created in the constructor, or later by Initialize when
 * initialization is deferred. TestConnection and LoadSegmentFieldDetails each open a new
 * connection to read metadata from the file. LoadSegmentFieldDetails fills RootMasterSegment and
 * FieldList, which LoadSegmentDescriptions and ConfigureFieldRepeatability then annotate, so those
 * two do nothing until it has succeeded. UpdateFieldSchema aligns the used field types with a
 * table's column types.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using Seagull.Data.Core;
using Seagull.Data.SAPIDocFileClient;
using TorraTia.DataAccess;
using TorraTia.Interfaces;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;

namespace TorraTia.Model
{
    public class SAPIDocFileConnectionDescriptor : ConnectionDescriptorBase, ISAPIDocFileConnectionDescriptor
    {
        public SAPIDocFileConnectionDescriptor(String connectionString, String providerParametersString, 
                                               Boolean deferInitialization = false) 
            : base(ConnectionType.IDocFile)
		{
			Builder = new SAPIDocFileDbConnectionStringBuilder(connectionString);
            // The provider parameters must be parsed before GroupChangeSegmentName is read below,
            // because that property is stored in this builder.
            _SAPIDocProviderParameters = new SAPIDocProviderParametersStringBuilder(providerParametersString);

			// With deferInitialization true, SchemaProvider stays null until Initialize runs. That
			// lets the provider parameters be changed first, for example by
			// CopyConnectionInfoFrom.
			if (!deferInitialization)
			{
                SchemaProvider = new DbSchemaProviderSAPIDocFile(new SAPIDocFileClientFactory(providerParametersString),
                    new DescriptorFactory(
                            new DefaultSyntaxHelper(DbConnectionType)));
			}

            SupportsDynamicRefresh = false;
            SupportsTypesSchema = false;

            // When the parameters name no master segment, a fixed placeholder name is stored.
            // ConfigureFieldRepeatability then finds no matching segment, unless the file has one
            // by that name, and changes nothing.
            if (String.IsNullOrWhiteSpace(GroupChangeSegmentName))
            {
                GroupChangeSegmentName = "NotY3tConf1gur3d";
            }
		}

        /// <summary>
        /// Builds the schema provider only if none exists, so repeated calls are no-ops. It uses
        /// the current ProviderParametersString, not the one passed to the constructor.
        /// </summary>
        public override void Initialize()
        {
            if (SchemaProvider == null)
            {
                if (Builder.ConnectionString == null &&
                    ProviderParametersString != null)
                {
                    // We need all the parameters, not just the new provider ones
                    _logger.Assert(false, "null parameters");
                }

                SchemaProvider = new DbSchemaProviderSAPIDocFile(new SAPIDocFileClientFactory(ProviderParametersString),
                    new DescriptorFactory(
                            new DefaultSyntaxHelper(DbConnectionType)));
            }
        }

        /// <summary>
        /// Each call returns a new connection, which the caller must dispose.
        /// </summary>
        public override DbConnection CreateConnection()
        {
            return new SAPIDocFileDbConnection(ConnectionString, ProviderParametersString);
        }

        public override void CopyConnectionInfoFrom(IDatabaseConnectionDescriptor descriptor)
        {
            base.CopyConnectionInfoFrom(descriptor);

            // Provider parameters are copied only from another IDoc file descriptor; other
            // descriptor types contribute only what the base copies.
            var newDescriptor = descriptor as ISAPIDocFileConnectionDescriptor;
            if (newDescriptor != null)
            {
                ProviderParametersString = newDescriptor.ProviderParametersString;
            }
        }
        /// <summary>
        /// Opens the file to confirm it can be read. On success it records the IDoc type and
        /// release found in the file, separate from the configured IDocType and ReleaseVersion. It
        /// returns the connection's validity. Any exception is returned through error, with a false
        /// result.
        /// </summary>
        public Boolean TestConnection(out Exception error)
        {
            error = null;
            var result = false;
            try
            {
                // Reset first, so a thrown exception or a connection that does not open leaves
                // IsValid false.
                IsValid = false;
                var connection = CreateConnection() as SAPIDocFileDbConnection;
                using (connection)
                {
                    connection.Open();
                    if (connection.IsOpen())
                    {
                        IDocType = connection.IDocType;
                        IDocFileIDocType = connection.IDocFileIDocType;
                        IDocFileReleaseVersion = connection.IDocFileRelease;
                        IsValid = connection.IsValid;
                        result = IsValid;

                        connection.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                error = exc;
                _logger.Assert(false, "SAP Connection Error: {0}", exc.FlattenMessage());
            }
            return result;
        }

        /// <summary>
        /// Reads the control segment and field list from the file; the result depends on
        /// RootMasterSegment, which is cleared first along with the field list.
        /// </summary>
        public Boolean LoadSegmentFieldDetails(out Exception error)
        {
            error = null;
            var result = false;
            try
            {
                IsValid = false;
                RootMasterSegment = null;
                if (FieldList != null) FieldList.Clear();
                var connection = CreateConnection() as SAPIDocFileDbConnection;
                using (connection)
                {
                    connection.Open();
                    if (connection.IsOpen())
                    {
                        IsValid = connection.IsValid;
                        
                        if (IsValid)
                        {
                            RootMasterSegment = connection.IDocControlSegment;
                            BuildFieldList(connection.ParserFieldList);
                        }

                        connection.Close();
                    }
                    // True only when the connection opened, reported valid, and supplied a control
                    // segment.
                    result = RootMasterSegment != null;
                }
            }
            catch (Exception exc)
            {
                error = exc;
                _logger.Assert(false, "SAP Connection Error: {0}", exc.FlattenMessage());
            }
            return result;
        }

        /// <summary>
        /// Copies descriptions from SegmentDescriptions onto every segment in the tree, then onto
        /// each field whose segment is found. Fields with an unknown segment keep their previous
        /// description. It returns at once if the tree is missing or there are no descriptions.
        /// </summary>
        public void LoadSegmentDescriptions()
        {
            if (RootMasterSegment == null ||
                 SegmentDescriptions == null ||
                 SegmentDescriptions.Count == 0)
            {
                return;
            }

            RootMasterSegment.WalkTree(LookupSegmentDescription);

            if (FieldList == null) return;

            foreach (var field in FieldList)
            {
                var segment = RootMasterSegment.FindParserSegment(field.SegmentName);
                if (segment != null)
                {
                    field.SegmentDescription = segment.Description;
                }
            }
        }

        /// <summary>
        /// Sets IsRepeatable on every field relative to the segment named by
        /// GroupChangeSegmentName. If that segment is not in the tree, the fields keep their
        /// current flags.
        /// </summary>
        public void ConfigureFieldRepeatability()
        {
            if (String.IsNullOrWhiteSpace(GroupChangeSegmentName) ||
                FieldList == null ||
                RootMasterSegment == null)
            {
                return;
            }

            var master = RootMasterSegment.FindParserSegment(GroupChangeSegmentName);
            if (master == null) return;

            FieldList.ForEach(field => SetIsRepeatable(master, field));
        }

        /// <summary>
        /// Tries an exact key first, then returns the first key, in dictionary order, that the name
        /// starts with. For example, with only key "SEG1" mapped to "Header", "SEG1X" returns
        /// "Header". A blank name, a null table or no match gives an empty string.
        /// </summary>
        public String GetSegmentDescription(String segmentName)
        {
            if (String.IsNullOrWhiteSpace(segmentName) ||
                 SegmentDescriptions == null)
            {
                return String.Empty;
            }

            if (SegmentDescriptions.ContainsKey(segmentName))
            {
                return SegmentDescriptions[segmentName];
            }

            foreach (var key in SegmentDescriptions.Keys)
            {
                if (segmentName.StartsWith(key))
                {
                    return SegmentDescriptions[key];
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Finds the used field whose compound name equals each column name and adopts the column's
        /// .NET type where it differs. UsedFields is reassigned only if a type changed, and the
        /// return value says whether one did. A null table or column list fails with false.
        /// </summary>
        public Boolean UpdateFieldSchema(TableDescriptor table)
        {
            if (table == null ||
                 table.Columns == null)
            {
                _logger.Assert("null table or columns");
                return false;
            }

            var changeMade = false;
            var fields = UsedFields;
            foreach (var column in table.Columns)
            {
                var field = fields.Fields.FirstOrDefault(search => Field.CompoundName(search, false) == column.Name);
                if ((field != null) &&
                     (field.FieldType != column.DotNetType))
                {
                    changeMade = true;
                    field.FieldType = column.DotNetType;
                }
            }

            if (changeMade)
            {
                UsedFields = fields;
            }

            return changeMade;
        }

        private void LookupSegmentDescription(ParserSegment segment)
        {
            if (segment == null || String.IsNullOrWhiteSpace(segment.Name)) return;

            segment.Description = GetSegmentDescription(segment.Name);
        }

        /// <summary>
        /// A field is not repeatable if its segment is the master or any ancestor of it, since it
        /// then occurs once per master group. Otherwise it takes its own segment's Repeatable flag.
        /// A field whose segment is not found stays false.
        /// </summary>
        private void SetIsRepeatable(ParserSegment master, SAPIDocField field)
        {
            if (master == null || field == null) return;

            field.IsRepeatable = false;

            // Not repeatable within current master group
            for (var parent = master; parent != null; parent = parent.Parent)
            {
                if (ParserSegment.SegmentsEqual(parent.Name, field.SegmentName))
                {
                    return;
                }
            }

            // Check segment repeatable flag
            var fieldSegment = RootMasterSegment.FindParserSegment(field.SegmentName);

            if (fieldSegment == null) return;

            field.IsRepeatable = fieldSegment.Repeatable;
        }

        private void BuildFieldList(List<ParserField> parserFieldList)
        {
            // A null parser list sets FieldList to null, not to an empty list, so callers check
            // FieldList for null.
            if (parserFieldList == null)
            {
                FieldList = null;
                return;
            }

            // An existing list is reused and cleared, so references already handed out see the new
            // contents.
            if (FieldList == null)
            {
                FieldList = new List<SAPIDocField>();
            }
            FieldList.Clear();


            foreach (var field in parserFieldList)
            {
                var newField = new SAPIDocField(field.SegmentName, field.Name, field.Description);
                // Only fields in a repeating segment carry a multiline rule.
                if (field.RepeatingSegmentRule != null)
                {
                    newField.RepeatingRuleSet = field.RepeatingSegmentRule.MultilineRule;
                }
                FieldList.Add(newField);
            }
        }

        /// <summary>
        /// Stored in the provider parameters, not in the connection string.
        /// </summary>
        public override Boolean CaseSensitiveQuery
        {
            get
            {
                return _SAPIDocProviderParameters.CaseSensitiveQuery;
            }
            set
            {
                _SAPIDocProviderParameters.CaseSensitiveQuery = value;
            }
        }

        public override String ConnectionString
        {
            get
            {
                return Builder.ConnectionString;
            }
            set
            {
                // With no builder the value is dropped, and an equal value causes no write.
                if (Builder == null) return;
                if (Builder.ConnectionString == value) return;

                Builder.ConnectionString = value;
            }
        }

        public override String DatabaseName
        {
            get
            {
                // Falls back to the IDoc file name without extension. For example, a base name
                // that is blank and a path ending in "orders.idoc" give "orders". With no path the
                // result is an empty string.
                return String.IsNullOrWhiteSpace(base.DatabaseName)
                    ? (String.IsNullOrWhiteSpace(IDocFilePathName)
                       ? String.Empty
                       : Path.GetFileNameWithoutExtension(IDocFilePathName))
                    : base.DatabaseName;
            }
            set
            {
                base.DatabaseName = value;
            }
        }

        /// <summary>
        /// The getters below give null, or false, when Builder is not an IDoc file builder. The
        /// setters write straight to SAPIDocBuilder.
        /// </summary>
        public String IDocDefinitionName
        {
            get
            {
                return SAPIDocBuilder == null ? null : SAPIDocBuilder.IDocDefinitionName;
            }
            set
            {
                SAPIDocBuilder.IDocDefinitionName = value;
            }
        }

        public String IDocType
        {
            get
            {
                return SAPIDocBuilder == null ? null : SAPIDocBuilder.IDocType;
            }
            set
            {
                SAPIDocBuilder.IDocType = value;
            }
        }

        /// <summary>
        /// Set by TestConnection from the file contents, not from configuration.
        /// </summary>
        public String IDocFileIDocType { get; private set; }

        public String ReleaseVersion
        {
            get
            {
                return SAPIDocBuilder == null ? null : SAPIDocBuilder.Release;
            }
            set
            {
                SAPIDocBuilder.Release = value;
            }
        }

        public String IDocFileReleaseVersion { get; private set; }

        public String IDocFilePathName
        {
            get
            {
                return SAPIDocBuilder == null ? null : SAPIDocBuilder.IDocFilePathName;
            }
            set
            {
                SAPIDocBuilder.IDocFilePathName = value;
            }
        }

        /// <summary>
        /// Another name for IDocFilePathName; both read and write the same builder value.
        /// </summary>
        public String PathName
        {
            get { return IDocFilePathName; }
            set { IDocFilePathName = value; }
        }

        public String ParserFilePathName
        {
            get 
            {
                return SAPIDocBuilder == null ? null : SAPIDocBuilder.ParserFilePathName;
            }
            set
            {
                SAPIDocBuilder.ParserFilePathName = value;
            }
        }

        public String TableName
        {
            get
            {
                return SAPIDocBuilder == null ? null : SAPIDocBuilder.TableName;
            }
        }

        public Boolean UseEmptyData
        {
            get
            {
                return SAPIDocBuilder == null ? false : SAPIDocBuilder.UseEmptyData;
            }
            set
            {
                SAPIDocBuilder.UseEmptyData = value;
            }
        }

        /// <summary>
        /// The segment that starts a new master group, used by ConfigureFieldRepeatability.
        /// </summary>
        public String GroupChangeSegmentName
        {
            get { return _SAPIDocProviderParameters.MasterSegmentName; }
            set { _SAPIDocProviderParameters.MasterSegmentName = value; }
        }
        public SAPIDocFields UsedFields
        {
            get { return _SAPIDocProviderParameters.SAPIDocFields; }
            set { _SAPIDocProviderParameters.SAPIDocFields = value; }
        }

        /// <summary>
        /// Set by TestConnection and LoadSegmentFieldDetails from the last opened connection.
        /// </summary>
        public Boolean IsValid { get; private set; }

        public String ProviderParametersString
        {
			get
			{
				return _SAPIDocProviderParameters.ConnectionString;
			}
			set
			{
				// Equal values are skipped, so the parameters builder is not reparsed.
				if (_SAPIDocProviderParameters.ConnectionString == value)
				{
					return;
				}
				_SAPIDocProviderParameters.ConnectionString = value;
			}
        }

        /// <summary>
        /// A typed view of Builder; it is null when Builder is another builder type.
        /// </summary>
        public SAPIDocFileDbConnectionStringBuilder SAPIDocBuilder { get { return Builder as SAPIDocFileDbConnectionStringBuilder; } }

        public ParserSegment RootMasterSegment { get; private set; }
        public List<SAPIDocField> FieldList { get; private set; }
        /// <summary>
        /// Set by the caller; keys are segment names or name prefixes matched by
        /// GetSegmentDescription.
        /// </summary>
        public Dictionary<String, String> SegmentDescriptions { get; set; }

        SAPIDocProviderParametersStringBuilder _SAPIDocProviderParameters;

        /// <summary>
        /// A single logger shared by all instances.
        /// </summary>
        static Log _logger = new Log();
    }

}
