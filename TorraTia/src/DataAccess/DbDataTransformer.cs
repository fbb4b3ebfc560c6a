namespace TorraTia.DataAccess
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Seagull.Framework;
    using Seagull.Framework.Exceptions;
    using Seagull.Framework.Logging;
    using Seagull.Framework.Serialization;
    using Seagull.Framework.Utility;
    using Seagull.Data;
    using Seagull.Data.Core;
    using Seagull.Data.SharedConnections;
    using Seagull.Data.XmlSerialization;
    using Seagull.Data.XmlSerialization.XmlSerializationUtility;
    using Seagull.Data.ClientBase;
    using Seagull.Data.Databases;
    using Seagull.Data.TextFileClient;
    using TorraTia.Interfaces;
    using TorraTia.Model;
    using TorraTia.ConnectionDialog.Utility;
    using FieldData = Seagull.Data.XmlSerialization.FieldData;


    /// <summary>
    /// Instance methods load and save setup data and may use the schema engine given at
    /// construction. The static methods turn descriptors back into parser-level field, table, sort
    /// and join objects and build SELECT text, so they need no instance.
    /// </summary>
    public class DbDataTransformer
    {
        /// <summary>
        /// Shared by static and instance methods. Failed preconditions are reported through Assert,
        /// and the method then returns null, false or nothing instead of throwing, so callers must
        /// check results.
        /// </summary>
        private static Log _logger = new Log();

        /// <summary>
        /// Null when the constructor is called without an engine. In that case LoadTablesAndColumns
        /// returns false and the DB2 schema step is skipped. It is also handed to
        /// RecordSetMergeManager for SAP IDoc sources.
        /// </summary>
        ISchemaEngine _parentEngine;
        /// <summary>
        /// Used only by JoinDescriptorToMultiJoinData, which clears it before building each
        /// condition.
        /// </summary>
        System.Text.StringBuilder _scratchBuilder = new System.Text.StringBuilder();

        /// <summary>
        /// Without an engine the transformer can still serialise, and it can parse statements that
        /// name their columns or carry a last-known schema. A wildcard statement without a
        /// last-known schema cannot be expanded.
        /// </summary>
        public DbDataTransformer(ISchemaEngine parentEngine = null)
        {
            _parentEngine = parentEngine;
        }


        /// <summary>
        /// Serialises a whole record-set tree. The XML holds whatever RecordSetContainerToSetupData
        /// managed to add, so it is returned even when the out exception is set. That exception
        /// holds the result of the last child conversion, so an earlier child's exception can be
        /// replaced by a later one.
        /// </summary>
        public string RecordSetContainerToSetupDataXml(RecordSetContainer rootContainer, 
                                                       out Exception exception)
        {
            DatabaseSetupData setupData = new DatabaseSetupData();
            RecordSetContainerToSetupData(rootContainer, setupData, out exception);

            return DatabaseSetupDataToXml(setupData);
        }


        /// <summary>
        /// Serialises one record set on its own. RecordSetToSetupData is called with its default of
        /// adding the entry to setupData. When it returns null, for example with no selected tables
        /// and no custom SQL, an empty string comes back instead of XML.
        /// </summary>
        public string RecordSetDescriptorToSetupDataXml(RecordSetDescriptor recordSet, out Exception exception)
        {
            exception = null;

            DatabaseSetupData setupData = new DatabaseSetupData();
            if(RecordSetToSetupData(recordSet, setupData, out exception) == null)
            {
                return String.Empty;
            }
            
            return DatabaseSetupDataToXml(setupData);
        }


        /// <summary>
        /// Null input is asserted and gives an empty string. Otherwise the whole object graph is
        /// written by the framework's generic XmlBase serializer.
        /// </summary>
        public string DatabaseSetupDataToXml(DatabaseSetupData setupData)
        {
            if(setupData == null)
            {
                _logger.Assert("null DatabaseSetupData");
                return String.Empty;
            }


            bool _writeSettingsToDebug = false;
            return Seagull.Framework.Serialization.XmlBase<DatabaseSetupData>.Serialize(setupData, null, _writeSettingsToDebug);            
        }


        /// <summary>
        /// Loading entry point; the caller supplies the lists to fill. recordSetFactory is not
        /// checked here, but SetupDataToDescriptors rejects a null one, so the result is false
        /// either way. False also covers blank XML and a null result from deserialisation. True
        /// means the connections were rebuilt, even if some record sets were left out.
        /// </summary>
        public bool XmlToDescriptorLists(string setupXml, 
                                         IDatabaseRecordSetFactory recordSetFactory, 
                                         List<IDatabaseConnectionDescriptor> connections, 
                                         RecordSetContainer containerRoot)
        {
            if(connections == null || containerRoot == null)
            {
                _logger.Assert("null parameter");
                return false;
            }


            if(String.IsNullOrWhiteSpace(setupXml))
            {
                _logger.Assert("null xml string");
                return false;
            }
            

            // XmlToDatabaseSetupData repeats the blank check and also removes invalid options
            // before the data is used.
            DatabaseSetupData setupData = XmlToDatabaseSetupData(setupXml);
            if(setupData == null)
            {
                _logger.Assert("xml string failed deserialization");
                return false;
            }


            return SetupDataToDescriptors(setupData, recordSetFactory, connections, containerRoot);
        }


        /// <summary>
        /// Blank or whitespace-only input asserts and returns null. Otherwise TrimInvalidData is
        /// applied to the deserialised object before it is returned, so callers receive the trimmed
        /// data.
        /// </summary>
        public DatabaseSetupData XmlToDatabaseSetupData(string setupXml)
        {
            if(String.IsNullOrWhiteSpace(setupXml))
            {
                _logger.Assert("null xml string");
                return null;
            }

            DatabaseSetupData setupData = Seagull.Framework.Serialization.XmlBase<DatabaseSetupData>.Deserialize(setupXml);

            // delete invalid options
            setupData.TrimInvalidData();

            return setupData;
        }


        /// <summary>
        /// Rebuilds the model from setup data in a fixed order: file connections, then shared
        /// connections, then record sets. The order matters because CreateRecordSetDescriptor
        /// resolves each record set's connection by name in the list just built. connections is
        /// emptied first, but containerRoot.Children is only appended to, so anything already under
        /// the root stays.
        /// </summary>
        public bool SetupDataToDescriptors(DatabaseSetupData setupData, IDatabaseRecordSetFactory recordSetFactory,
                                           List<IDatabaseConnectionDescriptor> connections, RecordSetContainer containerRoot)
        {
                
            if(setupData == null || recordSetFactory == null || connections == null || containerRoot == null)
            {
                _logger.Assert("null parameter");
                return false;
            }


            // The connection list is replaced: file connections come first, then shared
            // connections flagged IsShared, and CreateRecordSetDescriptor takes the first name
            // match, so a file connection wins over a shared one with the same name.
            connections.Clear();

            // turn connection data into IDatabaseConnectionDescriptors
            foreach(DatabaseConnectionData connectionData in setupData.DatabaseConnections)
            {
                // find recordSetData so we can check for JobControl provider parameters
                RecordSetData recordSetData = null;
                // Only the top-level RecordSets are searched, and the first one naming this
                // connection is taken. With two record sets on one connection, the second one's
                // ProviderParameters are not used here, and record sets nested inside a
                // MultiRecordSetData do not contribute.
                foreach(RecordSetData rs in setupData.RecordSets)
                {
                    if(rs.Connection == connectionData.Name)
                    {
                        recordSetData = rs;
                        break;
                    }
                }

                // turn connectionData into descriptor
                var connectionDescriptor = ConnectionDataToConnectionDescriptor(connectionData,
                                                                                recordSetData == null? null : recordSetData.SelectCommand,
                                                                                recordSetFactory);
                // ConnectionDataToConnectionDescriptor has already asserted when it returns null.
                // The connection is then absent, and any record set naming it is dropped by
                // CreateRecordSetDescriptor.
                if(connectionDescriptor != null)
                {
                    connections.Add(connectionDescriptor);
                } 
            }


            // add shared connections
            {
                List<DatabaseConnectionData> sharedConnectionData = null;
                // Shared connections are read on every load, so they are present even when the
                // setup XML does not list them.
                SharedConnectionManager.ReadSharedConnections(ref sharedConnectionData);
                // A list that is still null after the call means no shared connections were read,
                // so only the connections from the setup data are available.
                if(sharedConnectionData != null)
                {
                    foreach(DatabaseConnectionData connectionData in sharedConnectionData)
                    {
                        // find recordSetData so we can check for JobControl provider parameters
                        RecordSetData recordSetData = null;
                        foreach(RecordSetData rs in setupData.RecordSets)
                        {
                            if(rs.Connection == connectionData.Name)
                            {
                                recordSetData = rs;
                                break;
                            }
                        }

                        // turn connectionData into descriptor
                        var connectionDescriptor = ConnectionDataToConnectionDescriptor(connectionData,
                                                                                        recordSetData == null? null : recordSetData.SelectCommand,
                                                                                        recordSetFactory);
                        if(connectionDescriptor != null)
                        {
                            // The flag marks descriptors that came from the shared store rather
                            // than from setupData.DatabaseConnections.
                            connectionDescriptor.IsShared = true;
                            connections.Add(connectionDescriptor);
                        } 
                    }
                }
            }       // end: add shared connections


            // Multi-record-set entries become nested containers; plain record sets without a
            // SelectCommand are skipped with an assertion rather than failing the whole load.
            foreach(RecordSetData recordSet in setupData.RecordSets)
            {
                // MultiRecordSetData derives from RecordSetData, so this cast is what separates
                // containers from plain record sets in the same list.
                var multiRecordSetData = recordSet as MultiRecordSetData;
                if(multiRecordSetData != null)
                {
                    // deserialize container
                    RecordSetContainer container = CreateRecordSetContainer(setupData, multiRecordSetData, 
                                                                            containerRoot, recordSetFactory, 
                                                                            connections);

                    // Guards against a null from the factory. Otherwise CreateRecordSetContainer
                    // returns the container it created even when none of its children or joins
                    // could be built.
                    if(container != null)
                    {
                        containerRoot.Children.Add(container);
                    }

                    continue;
                }


                if(recordSet.SelectCommand == null)
                {
                    _logger.Assert("Connection {0} has no SelectCommand", recordSet.Connection);
                    continue;
                }


                // A null here means the named connection was not among those built above, and the
                // record set is dropped. A non-null descriptor may still be only partly filled if
                // its SELECT failed to parse.
                var recordSetDescriptor = CreateRecordSetDescriptor(setupData, recordSet, 
                                                                    recordSetFactory, connections);
                if(recordSetDescriptor != null)
                {
                    // Each plain record set gets its own container under the root, holding the
                    // descriptor. This is the shape RecordSetContainerToSetupData expects when it
                    // reads container.Descriptor on save.
                    var recordSetContainer = recordSetFactory.CreateRecordSetContainer(recordSetDescriptor, containerRoot);
                    containerRoot.Children.Add(recordSetContainer);
                }
            }


            // Returns true even when individual record sets or containers could not be built;
            // those are only logged and left out.
            return true;
        }


        /// <summary>
        /// Builds one container level recursively. Children are created first and joins last,
        /// because AddContainerJoinCondition resolves both sides through FirstRecordSet and
        /// FindRecordSet on the finished children. multiRecordSetData and recordSetFactory are used
        /// without a null check.
        /// </summary>
        public RecordSetContainer CreateRecordSetContainer(DatabaseSetupData setupData, MultiRecordSetData multiRecordSetData, 
                                                           RecordSetContainer parent,
                                                           IDatabaseRecordSetFactory recordSetFactory,
                                                           List<IDatabaseConnectionDescriptor> connections)
        {
            // Created with its parent before any child, so the children can be given it as their
            // parent.
            var returnContainer = recordSetFactory.CreateRecordSetContainer(multiRecordSetData.Name, parent);
            returnContainer.IsPrimary = multiRecordSetData.Primary;

            foreach(RecordSetData recordSet in multiRecordSetData.RecordSets)
            {
                var childMultiRecordSet = recordSet as MultiRecordSetData;
                if(childMultiRecordSet != null)
                {
                    // The new container is passed as parent, so nesting depth in the XML maps
                    // directly to depth in the tree.
                    var childContainer = CreateRecordSetContainer(setupData, childMultiRecordSet, returnContainer, 
                                                                  recordSetFactory, connections);

                    if(childContainer != null)
                    {
                        returnContainer.Children.Add(childContainer);
                    }
                    continue;
                }

                var recordSetDescriptor = CreateRecordSetDescriptor(setupData, recordSet, 
                                                                    recordSetFactory, connections);
                if(recordSetDescriptor != null)
                {
                    var recordSetContainer = recordSetFactory.CreateRecordSetContainer(recordSetDescriptor, returnContainer);
                    returnContainer.Children.Add(recordSetContainer);
                }
            }


            // A single Join takes precedence; the Joins list is read only when Join is absent,
            // mirroring how CreateContainerSetupData writes them.
            if(multiRecordSetData.Join != null)
            {
                AddContainerJoinCondition(setupData, returnContainer, recordSetFactory, connections, multiRecordSetData.Join);
            }
            else if(multiRecordSetData.Joins != null && multiRecordSetData.Joins.Count > 0)
            {
                foreach(JoinData joinData in multiRecordSetData.Joins)
                {
                    AddContainerJoinCondition(setupData, returnContainer, recordSetFactory, connections, joinData);
                }
            }
            else
            {
                // A container without joins is still returned and kept. The absence is logged only
                // as a warning, not as an assertion.
                _logger.Warning("DbDataTransformer.CreateRecordSetcontainer: No Join Conditions");
            }


            return returnContainer;
        }


        /// <summary>
        /// Rebuilds one container join from its stored text. The condition is parsed into two
        /// fields, and each field's record-set name selects a child record set. Its table and
        /// column are then looked up in that record set's SelectedTables, and a JoinDescriptor is
        /// appended to container.Joins. Any failure asserts and adds nothing, leaving the container
        /// with fewer joins.
        /// </summary>
        public void AddContainerJoinCondition(DatabaseSetupData setupData, RecordSetContainer container, 
                                              IDatabaseRecordSetFactory recordSetFactory,
                                              List<IDatabaseConnectionDescriptor> connections,
                                              JoinData joinData)
        {
            if(setupData == null || recordSetFactory == null || container == null || connections == null || joinData == null)
            {
                _logger.Assert("invalid inputs");
                return;
            }

            // The first record set serves as a sanity check and supplies the element factory that
            // builds the join descriptor below.
            RecordSetDescriptor descriptor = container.FirstRecordSet();
            if(descriptor == null || descriptor.SyntaxHelper == null || descriptor.Connection == null || descriptor.Connection.SchemaProvider == null || descriptor.Connection.SchemaProvider.ElementFactory == null)
            {
                _logger.Assert("null record set parameter");
                return;
            }


            // The join condition is parsed with text-file quoting to match how
            // JoinDescriptorToMultiJoinData writes it, not with the quoting of the container's own
            // record sets.
            IDbSchemaProvider schemaProvider = new DbSchemaProviderTextFile(new TextFileClientFactory(null), 
                                                                            new DescriptorFactory(new DefaultSyntaxHelper(ConnectionType.TextFile, "")));
            ISyntaxHelper syntaxHelper = schemaProvider.SyntaxHelper;


            // parse left field (FieldData)
            FieldName leftField, rightField;
            // EqualTo is only the starting value, passed by reference; the parser can replace it
            // with the operator found in the condition text.
            DbOperator operator_ = DbOperator.EqualTo;
            // Only the first character of each quote string is passed to the parser, so
            // multi-character quotes are not recognised here.
            if(!DatabaseParser.ParseJoinCondition(joinData.Condition, syntaxHelper.BeginQuote[0], syntaxHelper.EndQuote[0], out leftField, 
                out rightField, ref operator_))
            {
                _logger.Assert("could not parse Join Condition");
                return;
            }
            
            TableDescriptor leftTable;
            ColumnDescriptor leftColumn;
            // GetTableColumn rejects a field without a record-set name, so a condition written
            // with plain table-qualified names cannot be resolved here.
            if(!GetTableColumn(container, leftField, out leftTable, out leftColumn))
            {
                _logger.Assert("cannot find left table/column from Join Condition");
                return;
            }


            TableDescriptor rightTable;
            ColumnDescriptor rightColumn;
            if(!GetTableColumn(container, rightField, out rightTable, out rightColumn))
            {
                _logger.Assert("cannot find right table/column from Join Condition");
                return;
            }


            // The first record set's element factory builds the join whichever record sets the two
            // sides belong to. joinData.Type supplies the join type stored by
            // JoinDescriptorToMultiJoinData.
            ISchemaElementFactory elementFactory = descriptor.Connection.SchemaProvider.ElementFactory;
            container.Joins.Add(elementFactory.CreateJoinDescriptor(leftTable, leftColumn, rightTable, rightColumn, operator_, joinData.Type));
        }


        /// <summary>
        /// Resolves the record set's connection by name and initialises it. It then creates a blank
        /// descriptor of that connection's type, builds a database interface from the matching
        /// connection data, and fills the descriptor from the stored SELECT. It returns null only
        /// when no connection descriptor has the name; every other problem still yields a
        /// descriptor, possibly only partly filled.
        /// </summary>
        public RecordSetDescriptor CreateRecordSetDescriptor(DatabaseSetupData setupData, RecordSetData recordSetData, 
                                                             IDatabaseRecordSetFactory recordSetFactory, 
                                                             List<IDatabaseConnectionDescriptor> connections)
        {
            // The lookup is an exact, case-sensitive string comparison that takes the first match.
            // For example, a record set naming "@orders" does not find a connection named
            // "@Orders".
            var connection = connections.FirstOrDefault(conn => {return conn.Name == recordSetData.Connection;});
            if(connection == null)
            {
                _logger.Assert("Can't find Connection: {0}", recordSetData.Connection);
                return null;
            }


            // Initialize is called before the blank record set is created so that DbConnectionType
            // and the schema provider are available.
            connection.Initialize();
            RecordSetDescriptor recordSetDescriptor = recordSetFactory.CreateBlankRecordSet(connection.DbConnectionType);
            recordSetDescriptor.Connection = connection;


            DatabaseErrorCode errorCode;
            string          errorMessage;
            var dbConnectionData = Seagull.Data.XmlSerialization.XmlSerializationUtility.XmlSerializationUtility.GetDatabaseConnectionData(recordSetData.Connection, 
                                                                                                        setupData.DatabaseConnections, 
                                                                                                        "", 
                                                                                                        out errorCode, 
                                                                                                        out errorMessage);
            // With no matching connection data the interface stays null, and
            // RecordSetDataToRecordSetDescriptor then returns early, leaving a descriptor that has
            // only its connection set.
            DatabaseInterface databaseInterface = (dbConnectionData == null) ? null : 
                                                  DatabaseInterfaceFactory.CreateDatabaseInterface(dbConnectionData, 
                                                                                                   recordSetData.SelectCommand);
            // Connection must already be set at this point, because parsing builds tables and
            // columns through descriptor.Connection.SchemaProvider.ElementFactory.
            RecordSetDataToRecordSetDescriptor(databaseInterface, recordSetData, recordSetDescriptor);

            return recordSetDescriptor;
        }


        /// <summary>
        /// Turns stored connection data into a live descriptor. Stored credentials are merged back
        /// into the connection string, and the select command's ProviderParameters, null when there
        /// is no select command, are passed along with it. A null result from the factory asserts
        /// and returns null.
        /// </summary>
        public IDatabaseConnectionDescriptor ConnectionDataToConnectionDescriptor(DatabaseConnectionData connectionData, SelectCommandData selectCommandData, IDatabaseRecordSetFactory recordSetFactory)
        {
            if(connectionData == null || recordSetFactory == null)
            {
                _logger.Assert("null parameter");
                return null;
            }

            
            string connectionString = DatabaseUtility.GetConnectionStringWithUsernameAndPassword(connectionData.Type, 
                                                                                                 connectionData.ConnectionString, 
                                                                                                 connectionData.Credentials);
            string providerParameters = selectCommandData == null? null : selectCommandData.ProviderParameters;
            var returnConnection = recordSetFactory.CreateConnectionDescriptor(connectionData.Type, 
                                                                               connectionString, 
                                                                               providerParameters, 
                                                                               true);
            if(returnConnection == null)
            {
                _logger.Assert("null IDatabaseConnectionDescriptor");
                return null;
            }
            // The setup name is assigned after creation. CreateRecordSetDescriptor and
            // RecordSetToSetupData both find connections by this name.
            returnConnection.Name = connectionData.Name;

            return returnConnection;
        }


        /// <summary>
        /// Applies a stored record set to a descriptor. Name and Primary are set before parsing, so
        /// they survive a failed parse. Aliases and last-known column types are added only when the
        /// parse succeeds. Any null input, a missing SelectCommand or a missing SyntaxHelper
        /// asserts and leaves the descriptor untouched.
        /// </summary>
        public void RecordSetDataToRecordSetDescriptor(DatabaseInterface databaseInterface, RecordSetData recordSet, RecordSetDescriptor descriptor)
        {
            if(databaseInterface == null || recordSet == null || recordSet.SelectCommand == null || descriptor == null || descriptor.SyntaxHelper == null)
            {
                _logger.Assert("null parameter");
                return;
            }

            // The last-known schema is handed to the database interface before parsing so
            // providers can use it when the live schema is unavailable.
            databaseInterface.LastKnownSchemaFieldList = recordSet.LastKnownSchemaFieldList;

            descriptor.Name = recordSet.Name;
            descriptor.IsPrimary = recordSet.Primary;

            var selectData = recordSet.SelectCommand;

            // custom SQL
            if(selectData.Custom)
            {
                // Set before parsing because descriptor.UseCustomSql is passed into
                // SqlParserComponents, which tells the parser the statement is custom.
                descriptor.UseCustomSql = true;
                descriptor.CustomSql = selectData.Command;
            }

            Exception exception;
            bool parsedSuccessfully = SelectStatementToRecordSetDescriptor(databaseInterface, descriptor, 
                                                                           selectData.Command, out exception, 
                                                                           recordSet.LastKnownSchemaFieldList);

            // Aliases and last-known types are applied only after a successful parse, because they
            // are looked up on tables and columns the parse creates.
            if(!parsedSuccessfully)
            {
                return;
            }

            AliasDataToRecordSetDescriptor(recordSet, descriptor);

            LastKnownSchemaToRecordSetDescriptor(recordSet, descriptor);
        }


        /// <summary>
        /// Parses SELECT text into the descriptor in stages. The statement is parsed with a live
        /// connection, and tables and columns are built from the field list, from the last-known
        /// schema, or by loading the schema for a wildcard select. Tables are then linked back to
        /// the descriptor, DB2 or SAP IDoc specifics are applied, and order by, join conditions and
        /// filter follow. False means the parse failed, no tables could be built, or a join was
        /// left unresolved. descriptor.SyntaxHelper is read without a null check;
        /// RecordSetDataToRecordSetDescriptor checks it before calling.
        /// </summary>
        public bool SelectStatementToRecordSetDescriptor(DatabaseInterface databaseInterface, RecordSetDescriptor descriptor, 
                                                         string selectStatement, out Exception exception,
                                                         List<FieldData> lastKnownSchema = null)
        {
            exception = null;

            if(databaseInterface == null || descriptor == null)
            {
                _logger.Assert("null parameter");
                return false;
            }


            // Both quote pairs come from the descriptor's syntax helper, so the parser recognises
            // quoting in the form this connection type writes it.
            string beginQuote = descriptor.SyntaxHelper.BeginQuote;
            string endQuote = descriptor.SyntaxHelper.EndQuote;

            string dataStartQuote = descriptor.SyntaxHelper.DataStartQuote;
            string dataEndQuote = descriptor.SyntaxHelper.DataEndQuote;

            var selectComponents = new SqlParser();
            SqlParserComponents selectStatementComponents;


            // The connection is opened only for parsing and is disposed before the descriptor is
            // filled.
            using(var dbConnection = databaseInterface.CreateDbConnection())
            {
                // The components object carries the statement into the parser and carries the
                // results (fields, joins, order by, queries) back out.
                selectStatementComponents = new SqlParserComponents(selectStatement, 
                                                                    dbConnection, 
                                                                    databaseInterface.DatabaseType,
                                                                    beginQuote,
                                                                    endQuote,
                                                                    dataStartQuote,
                                                                    dataEndQuote,
                                                                    descriptor.UseCustomSql,
                                                                    databaseInterface.SupportsDistinctKeyword);

                // On a parse failure a non-blank statement is kept as custom SQL so the user's
                // text is not lost when the setup is saved again.
                if(!selectComponents.ParseSelectStatement(selectStatementComponents, out exception))
                {
                    if(!String.IsNullOrWhiteSpace(selectStatement))
                    {
                        descriptor.CustomSql = selectStatement;
                        descriptor.UseCustomSql = true;
                    }

                    // Logged as an error, not an assertion; the out exception carries the parser's
                    // reason.
                    _logger.Error("TransformSelectStatement failed with: " + selectStatement);
                    return false;
                }
            }       // end: using
                

            // The text-file path of BuildSelect writes DISTINCT when AllowDuplicates is false, so
            // the flag survives a save and reload.
            descriptor.AllowDuplicates = selectStatementComponents.AllowDuplicates;


            // get info from lastKnownSchema
            List<FieldName> lastKnownSchemaFieldNameList = null;
            // A last-known schema with entries stands in for the column list when the statement
            // has none, for example SELECT *.
            bool hasLastKnownSchema = lastKnownSchema != null && lastKnownSchema.Count > 0;
            if(hasLastKnownSchema)
            {
                lastKnownSchemaFieldNameList = CreateFieldNamesFromLastKnownSchema(lastKnownSchema, descriptor.SyntaxHelper);
            }


            // BEGIN: fill table/column data
            if(selectStatementComponents.Fields.Count == 0)
            {
                // Checked before the wildcard path, so a record set with a stored schema is
                // rebuilt from that schema without listing tables through the engine.
                if(hasLastKnownSchema)
                {
                    if(lastKnownSchemaFieldNameList == null || lastKnownSchemaFieldNameList.Count < 1)
                    {
                        // Returned before SelectedTables is set, because every stored name failed
                        // to parse and no table can be built.
                        return false;
                    }

                    descriptor.SelectedTables = new List<TableDescriptor>();
                    // When the stored names carry no table name, FieldNamesToTablesColumns takes
                    // the table name from the single join entry instead.
                    FieldNamesToTablesColumns(lastKnownSchemaFieldNameList, selectStatementComponents.Joins, 
                                              descriptor.SelectedTables, descriptor.Connection.SchemaProvider.ElementFactory);
                }

                // load all tables
                else if(!LoadTablesAndColumns(selectStatement, selectStatementComponents.Joins, descriptor))
                {
                    if(!String.IsNullOrWhiteSpace(selectStatement))
                    {
                        descriptor.CustomSql = selectStatement;
                        descriptor.UseCustomSql = true;
                    }
                    
                    return false;
                }
            }
            else
            {
                // A new list, so tables from an earlier fill of this descriptor are dropped.
                descriptor.SelectedTables = new List<TableDescriptor>();
                // Last-known fields missing from the statement are added to the field list, so
                // previously known columns survive a reparse.
                TransferLastKnownFields(selectStatementComponents.Fields, lastKnownSchemaFieldNameList);
                FieldNamesToTablesColumns(selectStatementComponents.Fields, selectStatementComponents.Joins, 
                                          descriptor.SelectedTables, descriptor.Connection.SchemaProvider.ElementFactory);
            }


            if(descriptor.LoadedTables != null)
            {
                // JoinDescriptorToMultiJoinData checks ParentRecordSet to decide whether a column
                // is written with its record-set-qualified name. Every table must therefore point
                // back here before the descriptor is saved inside a container. LoadedTables is set
                // only on the wildcard path.
                descriptor.LoadedTables.ForEach((TableDescriptor table) => {table.ParentRecordSet = descriptor; } );
            }


            if(descriptor.SelectedTables != null)
            {
                descriptor.SelectedTables.ForEach((TableDescriptor table) => {table.ParentRecordSet = descriptor; } );
            }
            // END: fill table/column data


            // fill DB2 table Pages
            if(databaseInterface.DatabaseType == ConnectionType.Db2LuwFile)
            {
                Exception tempException;
                List<TableDescriptor> tempTables;

                // Tables built from the statement get no TableSchema here, so the engine's table
                // list is read, and each table takes the TableSchema of the listed table with the
                // same name. DB2Rules makes ColumnDescriptorToFieldName put that schema into
                // qualified names. Without an engine, or when listing fails, this whole step is
                // skipped.
                if(_parentEngine != null && _parentEngine.ListTables(descriptor.Connection, out tempTables, out tempException))
                {
                    if(descriptor.LoadedTables != null)
                    {
                        descriptor.LoadedTables.ForEach((TableDescriptor table) =>
                        {
                            table.DB2Rules = true;
                            // Matched by exact name. A table the listing does not contain keeps
                            // DB2Rules set but gets no TableSchema from it.
                            TableDescriptor tempTable = tempTables.Find( (TableDescriptor x) => {return x.Name == table.Name;} );
                            if(tempTable != null)
                            {
                                table.TableSchema = tempTable.TableSchema;
                            }
                        }
                        );
                    }


                    if(descriptor.SelectedTables != null)
                    {
                        descriptor.SelectedTables.ForEach((TableDescriptor table) =>
                        {
                            table.DB2Rules = true;
                            TableDescriptor tempTable = tempTables.Find( (TableDescriptor x) => {return x.Name == table.Name;} );
                            if(tempTable != null)
                            {
                                table.TableSchema = tempTable.TableSchema;
                            }
                        }
                        );
                    }
                }
            }
            // SAPIDoc tables
            else if(databaseInterface.DatabaseType == ConnectionType.SAPIDocFile)
            {
                RecordSetMergeManager recordSetMerger = new RecordSetMergeManager(_parentEngine);
                // The merge manager updates the descriptor from the interface's field information.
                // It receives _parentEngine, which may be null.
                recordSetMerger.SAPIDocDatabaseInterfaceFieldInfoToRecordSet(databaseInterface, descriptor);
            }


            // fill Order By
            if(selectStatementComponents.OrderBy.Count > 0)
            {
                // Needs SelectedTables, so it runs after the table step. Sort fields that match no
                // table or column are dropped.
                SortDataToOrderBy(selectStatementComponents.OrderBy, descriptor);
            }


            // fill Join Conditions
            bool returnValue = true;
            // JoinTablesDataToJoinConditions returns false when some join could not be matched to
            // tables and columns, and that becomes this method's result even though the descriptor
            // is otherwise filled.
            if(selectStatementComponents.Joins.Count > 0)
            {
                descriptor.JoinConditions = new List<JoinDescriptor>();
                // Runs after the table step has added join columns to the tables, so the lookups
                // in JoinTablesDataToJoinConditions can find them.
                returnValue = JoinTablesDataToJoinConditions(selectStatementComponents.Joins, descriptor.SelectedTables, 
                                                             descriptor.JoinConditions, descriptor.Connection.SchemaProvider.ElementFactory);
            }


            // fill filter
            if(selectStatementComponents.Queries.Count > 0)
            {
                // Any exception from building the filter goes to the out parameter but does not
                // change the return value.
                QueryDataToFilter(databaseInterface, selectStatementComponents, descriptor, out exception);
            }

            return returnValue;
        }


        /// <summary>
        /// Maps parsed sort fields to columns already present in SelectedTables and rebuilds
        /// OrderBy from them. It asserts and returns when there are no selected tables.
        /// SortDescending is set on the column object itself, which is the flag BuildSelect and
        /// ColumnDescriptorToSortData read back.
        /// </summary>
        public void SortDataToOrderBy(List<SortData> sortFields, RecordSetDescriptor recordSet)
        {
            if(sortFields == null || recordSet == null || recordSet.SelectedTables == null || recordSet.SelectedTables.Count == 0)
            {
                _logger.Assert("invalid inputs");
                return;
            }


            if(recordSet.OrderBy == null)
            {
                recordSet.OrderBy = new List<ColumnDescriptor>();
            }
            // The existing sort order is replaced, not merged.
            recordSet.OrderBy.Clear();


            TableDescriptor table;
            ColumnDescriptor column;
            foreach(var sortField in sortFields)
            {
                // With a single selected table, sort fields are matched to it without a table
                // name; with several, the table name must match exactly or the sort field is
                // dropped.
                table = recordSet.SelectedTables[0];
                if(recordSet.SelectedTables.Count > 1)
                {
                    table = recordSet.SelectedTables.FirstOrDefault(table1 => {return table1.Name == sortField.FieldName.TableName;});
                }
                else if(!String.IsNullOrWhiteSpace(sortField.FieldName.TableName)
                        && table.Name != sortField.FieldName.TableName)
                {
                    _logger.Assert("invalid table name");
                    continue;
                }

                if(table == null)
                {
                    continue;
                }

                // Column names are compared exactly. A sort field naming a column that the table
                // step did not create is skipped.
                column = table.Columns.FirstOrDefault(column1 => {return column1.Name == sortField.FieldName.ColumnName;});
                if(column == null)
                {
                    continue;
                }

                column.SortDescending = sortField.SortDirection == SortDirection.Descending;
                recordSet.OrderBy.Add(column);
            }
        }


        /// <summary>
        /// Creates table descriptors with columns from parsed field names and join data. For
        /// example, fields Orders.Id and Customers.Name with a join Orders.CustId = Customers.Id
        /// give tables Orders and Customers. Orders gets Id from the fields and CustId from the
        /// join; Customers gets Name and then Id. joins is used without a null check.
        /// </summary>
        public void FieldNamesToTablesColumns(List<FieldName> fieldNames, 
                                              List<JoinTablesData> joins, List<TableDescriptor> tables, 
                                              ISchemaElementFactory elementFactory)
        {
            if(fieldNames == null || tables == null)
            {
                _logger.Assert("invalid inputs");
                return;
            }


            // The schema name of the first field is applied to every table created here; an empty
            // field list throws.
            string schemaName = fieldNames[0].SchemaName;
            List<string> tableNames = null;
            try
            {
                // Blank table names are ignored, so a mix of qualified and unqualified fields
                // counts as multi-table. The unqualified fields then match no named table below
                // and are added to none.
                var distinctTableNames = fieldNames.Where(field => {return !String.IsNullOrWhiteSpace(field.TableName);}).Select(field => {return field.TableName;}).Distinct();
                if(distinctTableNames != null)
                {
                    tableNames = distinctTableNames.ToList();
                    if(tableNames.Count == 0)
                    {
                        // An empty list is turned into null so that it selects single-table mode
                        // below, just as an exception from the query does.
                        tableNames = null;
                    }
                }
            }
            catch
            {
            }

            // Single-table mode means no field carries a table name; the table must then come from
            // a single join entry, otherwise nothing is added.
            bool singleTableMode = tableNames == null;

            if(singleTableMode)
            {
                // For example, unqualified fields Id and Name with a single join entry whose
                // LeftTable is Orders give one table, Orders, with both columns. With zero or
                // several entries nothing is added, and tables is left as it was passed in.
                if(joins.Count != 1)
                {
                    _logger.Assert("cannot determine table name");
                    return;
                }

                tableNames = new List<string>();
                tableNames.Add(joins[0].LeftTable.Name);
            }
            else
            {
                // Tables that appear only in joins are added too, so a joined table with no
                // selected fields still gets a descriptor, holding only its join columns.
                foreach(var join in joins)
                {
                    if(!tableNames.Contains(join.LeftTable.Name))
                    {
                        tableNames.Add(join.LeftTable.Name);
                    }

                    if(join.RightTable != null && !tableNames.Contains(join.RightTable.Name))
                    {
                        tableNames.Add(join.RightTable.Name);
                    }
                }
            }


            // Both callers in this class pass a newly created list, so clearing matters only for
            // outside callers.
            tables.Clear();
            foreach(var tableName in tableNames)
            {
                tables.Add(elementFactory.CreateTableDescriptor(tableName, schemaName));
            }


            // fill column info
            foreach(TableDescriptor table in tables)
            {
                List<string> columnNames = null;

                // single table
                if(singleTableMode)
                {
                    // In single-table mode every field's column goes to the one table; otherwise
                    // each table gets only the fields that name it.
                    columnNames = fieldNames.Select(field => field.ColumnName).ToList();
                }
                else
                {
                    // populate columns from join conditions
                    columnNames = fieldNames.Where(field => {return field.TableName == table.Name;}).Select(field => field.ColumnName).ToList();
                }
                

                if(columnNames == null)
                {
                    _logger.Assert("null column name list");
                    continue;
                }


                if(table.Columns == null)
                {
                    table.Columns = new List<ColumnDescriptor>();
                }

                    
                // Columns used by join conditions are added even when not selected in the
                // statement, so JoinTablesDataToJoinConditions can find them; duplicates are
                // skipped.
                foreach(JoinTablesData join in joins)
                {
                    if(join.LeftTable.Name == table.Name && join.LeftField != null && !columnNames.Contains(join.LeftField.ColumnName))
                    {
                        columnNames.Add(join.LeftField.ColumnName);
                    }

                    // RightField is not null-checked here, unlike LeftField, so a join with a
                    // right table but no right field throws.
                    if(join.RightTable != null && join.RightTable.Name == table.Name && !columnNames.Contains(join.RightField.ColumnName))
                    {
                        columnNames.Add(join.RightField.ColumnName);
                    }
                }


                // Every column created here is marked selected, including those added only for
                // join conditions, so BuildSelect later emits them as well.
                bool selectColumn = true;
                AddColumns(elementFactory, table, columnNames, selectColumn); 


                // select table for record count
                if(columnNames.Count != 0)
                {
                    // IsInUse is set only when the table got at least one column.
                    table.IsInUse = true;
                }
            }       // end: foreach table 
        }


        /// <summary>
        /// Resolves parsed joins to descriptors by looking up each side's table and column by name
        /// in tables. joinConditions is cleared first. Joins that cannot be resolved are skipped,
        /// with an assertion from FindTableColunm.
        /// </summary>
        public bool JoinTablesDataToJoinConditions(List<JoinTablesData> joinList, List<TableDescriptor> tables, 
                                                   List<JoinDescriptor> joinConditions, ISchemaElementFactory elementFactory)
        {
            if(joinList == null || tables == null || joinConditions == null)
            {
                _logger.Assert("null parameter");
                return false;
            }


            joinConditions.Clear();

            // A single join of method None is the plain single-table FROM, not a join condition,
            // so no descriptors are produced and the result counts as success.
            if(joinList.Count == 1 && joinList[0].JoinMethod == JoinMethod.None)
            {
                return true;
            }
            
            TableDescriptor leftTable;
            ColumnDescriptor leftColumn;
            TableDescriptor rightTable;
            ColumnDescriptor rightColumn;

            foreach(JoinTablesData joinTablesData in joinList)
            {
                // When the left side is not found, the && stops and the right side is not looked
                // up for that join.
                if(FindTableColunm(joinTablesData.LeftField, tables, out leftTable, out leftColumn) && 
                   FindTableColunm(joinTablesData.RightField, tables, out rightTable, out rightColumn))
                {
                    joinConditions.Add(elementFactory.CreateJoinDescriptor(leftTable, leftColumn, rightTable, rightColumn,
                                                                           joinTablesData.JoinOperator, joinTablesData.JoinMethod));
                }
            }


            // Success only if every join was resolved; e.g. 2 joins with one unmatched column
            // gives 1 != 2 and returns false.
            return joinConditions.Count == joinList.Count;
        }

        /// <summary>
        /// Resolves a record-set-qualified field inside a container. The record set is found by
        /// name with FindRecordSet, then the table and column are matched in its SelectedTables.
        /// </summary>
        bool GetTableColumn(RecordSetContainer container, FieldName field, out TableDescriptor table, out ColumnDescriptor column)
        {
            table = null;
            column = null;

            // Container joins need a record-set-qualified field; a field without a record-set name
            // cannot be resolved.
            if(container == null || field == null || String.IsNullOrWhiteSpace(field.RecordSetName))
            {
                _logger.Assert("null parameter");
                return false;
            }


            RecordSetDescriptor recordSet = container.FindRecordSet(field.RecordSetName);
            if(recordSet == null)
            {
                _logger.Assert("cannot find Record Set {0}", field.RecordSetName);
                return false;
            }


            return FindTableColunm(field, recordSet.SelectedTables, out table, out column);
        }

        /// <summary>
        /// Appends a new column from the factory for every name, without checking the columns
        /// already on the table. table.Columns must be non-null, which FieldNamesToTablesColumns
        /// ensures before calling.
        /// </summary>
        void AddColumns(ISchemaElementFactory elementFactory, TableDescriptor table, List<string> columnNames, bool selectColumn)
        {
            ColumnDescriptor column;
            foreach(string columnName in columnNames)
            {
                column = elementFactory.CreateColumnDescriptor();
                column.Name = columnName;
                column.Parent = table;
                column.IsSelected = selectColumn;

                table.Columns.Add(column);
            }
        }


        // fill Connection->LastKnownSchema and RecordSetDescriptor.SelectedTables[x].Columns[x].DotNetType
        void LastKnownSchemaToRecordSetDescriptor(RecordSetData recordSet, RecordSetDescriptor descriptor)
        {
            // With no stored fields the method returns before touching the connection, so its
            // LastKnownSchema keeps whatever it held.
            if(recordSet.LastKnownSchemaFieldList == null || recordSet.LastKnownSchemaFieldList.Count < 1)
            {
                return;
            }


            ISyntaxHelper syntaxHelper = descriptor.SyntaxHelper;

            // This is the ClientBase FieldData type that the connection's LastKnownSchema holds,
            // not the serialisation FieldData that the using alias names.
            List<Seagull.Data.ClientBase.FieldData> lastKnownSchema = new List<Seagull.Data.ClientBase.FieldData>();

            foreach(var field in recordSet.LastKnownSchemaFieldList)
            {
                Seagull.Data.ClientBase.FieldData fieldData = new Seagull.Data.ClientBase.FieldData();
                fieldData.Name = field.Name;
                fieldData.ShortTypeName = field.Type;
                // Added before any parsing, so every stored field reaches the connection's schema
                // even when it matches no column below.
                lastKnownSchema.Add(fieldData);

                // fill RecordSetDescriptor.SelectedTables.Columns.DotNetType
                FieldName nameParsed;
                // Last-known names are qualified and quoted; parsing them recovers table and
                // column to find the matching descriptor column.
                if(!DatabaseParser.ParseFieldName(field.Name, syntaxHelper.BeginQuote, syntaxHelper.EndQuote, out nameParsed) || nameParsed == null)
                {
                    _logger.Assert("unexpected failure");
                    continue;
                }

                TableDescriptor table = descriptor.FindTable(nameParsed.TableName);
                if(table == null)
                {
                    _logger.Assert("tableDescriptor = null");
                    continue;
                }

                ColumnDescriptor columnDescriptor = table.FindColumn(nameParsed.ColumnName);
                // A column that is not in the descriptor is skipped without an assertion, unlike a
                // missing table.
                if(columnDescriptor == null)
                {
                    continue;
                }

                // The inverse of RecordSetDescriptorToRecordSetData, which stores only the last
                // segment, e.g. "String" becomes "System.String".
                columnDescriptor.DotNetType = "System." + field.Type; // SYSTEM_STRING
            }       // end: foreach field


            // fill Connection->LastKnownSchema
            descriptor.Connection.LastKnownSchema = lastKnownSchema;
        }


        /// <summary>
        /// Restores the aliases stored by RecordSetDescriptorToRecordSetData. A table alias names
        /// its target table directly and is found with FindTable. A column alias names a quoted
        /// table-and-column target, which is parsed to find the table and then the column. Targets
        /// that match nothing leave the model unchanged.
        /// </summary>
        void AliasDataToRecordSetDescriptor(RecordSetData recordSet, RecordSetDescriptor descriptor)
        {
            if(recordSet.AliasList == null || recordSet.AliasList.Count < 1)
            {
                return;
            }


            ISyntaxHelper syntaxHelper = descriptor.SyntaxHelper;

            foreach(var alias in recordSet.AliasList)
            {
                if(alias.Type == AliasType.Table)
                {
                    // A missing target table is ignored silently here, while a missing table for a
                    // column alias asserts.
                    TableDescriptor tableDescriptor = descriptor.FindTable(alias.Target);
                    if(tableDescriptor != null)
                    {
                        // Stored alias names may be quoted; they are unquoted before being set on
                        // the model.
                        tableDescriptor.Alias = tableDescriptor.UnQuoteName(alias.Name);
                    }
                }
                else if(alias.Type == AliasType.Column)
                {
                    FieldName nameParsed;
                    if(!DatabaseParser.ParseFieldName(alias.Target, syntaxHelper.BeginQuote, syntaxHelper.EndQuote, out nameParsed) || nameParsed == null)
                    {
                        _logger.Assert("unexpected failure");
                        continue;
                    }

                    TableDescriptor table = descriptor.FindTable(nameParsed.TableName);
                    if(table == null)
                    {
                        _logger.Assert("tableDescriptor = null");
                        continue;
                    }

                    ColumnDescriptor columnDescriptor = table.FindColumn(nameParsed.ColumnName);
                    if(columnDescriptor != null)
                    {
                        columnDescriptor.Alias = columnDescriptor.UnQuoteName(alias.Name);
                    }
                }
                else
                {
                    _logger.Assert("bad alias type");
                }
            }
        }


        /// <summary>
        /// Asks the database interface to turn the parsed query parts into filter text, which
        /// replaces the descriptor's Filter. The interface's out exception is passed straight
        /// through.
        /// </summary>
        void QueryDataToFilter(DatabaseInterface dbInterface, SqlParserComponents parserComponents, RecordSetDescriptor descriptor, 
                               out Exception exception)
        {
            exception = null;

            if(dbInterface == null || parserComponents == null  || descriptor == null)
            {
                _logger.Assert("invalid inputs");
                return;
            }


            descriptor.Filter = dbInterface.CreateWhereClause(parserComponents, out exception);
        }


        /// <summary>
        /// Finds a table by exact name, then a column in it by exact name, taking the first match
        /// each time. Each failure asserts and returns false, with the outputs null or only the
        /// table set. For example, a field with no table name does not match a table that has a
        /// name.
        /// </summary>
        bool FindTableColunm(FieldName fieldData, List<TableDescriptor> tables, out TableDescriptor table, out ColumnDescriptor column)
        {
            table = null;
            column = null;

            if(fieldData == null || tables == null)
            {
                _logger.Assert("null parameter");
                return false;
            }
            
            table = tables.FirstOrDefault(toFind => {return toFind.Name == fieldData.TableName;});

            if(table == null)
            {
                _logger.Assert("Can't find  table: {0}", fieldData.TableName);
                return false;
            }


            if(table.Columns == null)
            {
                _logger.Assert("table has no columns: {0}", table.Name);
                return false;
            }


            column = table.Columns.FirstOrDefault(toFind => {return toFind.Name == fieldData.ColumnName;});

            if(column == null)
            {
                _logger.Assert("Can't find column: {0}", fieldData.ColumnName);
                return false;
            }


            return true;
        }


        /// <summary>
        /// Fills the descriptor for a statement that parsed with no fields. The statement must
        /// contain the provider's column wildcard, and the connection must pass the engine's test.
        /// Then either the single FROM table is created directly, or all tables are listed into
        /// LoadedTables and those named in the joins are selected. Finally the engine lists columns
        /// for the selected tables. Returns false on any failure; only a failed connection test is
        /// recorded on the descriptor.
        /// </summary>
        bool LoadTablesAndColumns(string selectStatement, List<JoinTablesData> joinTablesList, RecordSetDescriptor descriptor)
        {
            // Nothing to load 
            if(!selectStatement.Contains(descriptor.Connection.SchemaProvider.ColumnWildcard))
            {
                // Contains is a plain substring test, so a wildcard anywhere in the statement text
                // passes it.
                return false;
            }

            if(descriptor == null || descriptor.Connection == null || descriptor.Connection.SchemaProvider == null)
            {
                _logger.Assert("null parameter");
                return false;
            }


            if(_parentEngine == null)
            {
                _logger.Assert("null SchemaEngine");
                return false;
            }

            ISchemaEngine schemaEngine = _parentEngine;

            Exception exception;
            IDbSchemaProvider provider;

            // A failed connection test is recorded on the descriptor so the UI can report it.
            if(!schemaEngine.TestConnection(descriptor.Connection, out exception))
            {
                descriptor.CurrentError = RecordSetError.ConnectionError;
                descriptor.CurrentException = exception;
                return false;
            }
            else
            {
                provider = descriptor.Connection.SchemaProvider;
            }


            // BEGIN: add tables to RecordSet
            if(joinTablesList.Count == 1 && joinTablesList[0].LeftTable != null
               && joinTablesList[0].RightTable == null)
            {
                // A single join entry with only a left table is a single-table FROM. The table is
                // created from the factory without a schema, and LoadedTables is left as it was,
                // so no table listing is needed.
                descriptor.SelectedTables = new List<TableDescriptor>();
                descriptor.SelectedTables.Add(
                    provider.ElementFactory.CreateTableDescriptor(joinTablesList[0].LeftTable.Name, null));
            }
            else
            {
                List<TableDescriptor> loadedTables;

                if(!_parentEngine.ListTables(descriptor.Connection, out loadedTables, out exception))
                {
                    _logger.Assert("schemaEngine.ListTables failed");
                    return false;
                }

                
                // The listed tables are kept so that SelectTable can pick from them and the
                // ParentRecordSet step in SelectStatementToRecordSetDescriptor covers them too.
                descriptor.LoadedTables = loadedTables;


                foreach(JoinTablesData joinTablesData in joinTablesList)
                {
                    if(joinTablesData.LeftTable != null)
                    {
                        SelectTable(descriptor, joinTablesData.LeftTable);
                    }

                    if(joinTablesData.RightTable != null)
                    {
                        SelectTable(descriptor, joinTablesData.RightTable);
                    }
                }


                // Fails when none of the join tables were found in the listing, since there would
                // be no tables to list columns for.
                if(descriptor.SelectedTables == null || descriptor.SelectedTables.Count == 0)
                {
                    _logger.Assert("no tables selected");
                    return false;
                }
            }
            // END: add tables to RecordSet


            if(!_parentEngine.ListColumns(descriptor.Connection, descriptor.SelectedTables, out exception))
            {
                _logger.Assert("schemaEngine.ListColumns failed");
                return false;
            }


            return true;
        }


        /// <summary>
        /// Adds the loaded table with the given name to SelectedTables, reusing the instance from
        /// LoadedTables rather than creating one. A table named on both sides of a join, or in
        /// several joins, is added only once. A name not in the listing asserts and is skipped.
        /// </summary>
        void SelectTable(RecordSetDescriptor recordSet, TableName table)
        {
            if(recordSet == null || recordSet.LoadedTables == null || table == null)
            {
                _logger.Assert("null parameter");
                return;
            }


            if(recordSet.SelectedTables == null)
            {
                recordSet.SelectedTables = new List<TableDescriptor>();
            }

            TableDescriptor currentTable = recordSet.LoadedTables.FirstOrDefault(search => {return search.Name == table.Name;});
            if(currentTable == null)
            {
                _logger.Assert("table {0} not found", table.Name);
                return;
            }

            if(!recordSet.SelectedTables.Contains(currentTable))
            {
                recordSet.SelectedTables.Add(currentTable);
            }
        }


        /// <summary>
        /// Parses each stored qualified name with the connection's quotes. Names that fail to parse
        /// are dropped and the rest keep their order, so the result can be shorter than the input.
        /// </summary>
        List<FieldName> CreateFieldNamesFromLastKnownSchema(List<FieldData> lastKnownSchema, ISyntaxHelper syntaxHelper)
        {
            var retList = new List<FieldName>();
            FieldName field;

            foreach(var lastKnown in lastKnownSchema)
            {
                if(DatabaseParser.ParseFieldName(lastKnown.Name, syntaxHelper.BeginQuote, syntaxHelper.EndQuote, out field) && field != null)
                {
                    retList.Add(field);
                }
            }
            
            return retList;
        }

        void TransferLastKnownFields(List<FieldName> currentFields, List<FieldName> lastKnownFields)
        {
            // Nothing is transferred unless both lists exist and the last-known list has entries.
            if(currentFields == null || lastKnownFields == null || lastKnownFields.Count == 0)
            {
                return;
            }

            // Fields are compared by fully qualified name only if both lists carry table names;
            // otherwise by column name alone, so the same column name in two tables counts as
            // present.
            bool useTableNames = false;
            try
            {
                useTableNames = currentFields.Any(field => {return !String.IsNullOrWhiteSpace(field.TableName);} )
                                    && lastKnownFields.Any(field => {return !String.IsNullOrWhiteSpace(field.TableName);} ) ;
            }
            catch {}


            // For example, current [Orders.Id] and last-known [Orders.Id, Orders.Date] both carry
            // table names, so names are compared qualified and Orders.Date is appended. With
            // current [Id] and last-known [Orders.Id], useTableNames is false; the column names
            // match, and nothing is added.
            foreach(var lastKnown in lastKnownFields)
            {
                try
                {
                    if(!currentFields.Any(field => {
                                                       return useTableNames ?
                                                              field.TableAndColumnQualifiedWithQuotesEscaped == lastKnown.TableAndColumnQualifiedWithQuotesEscaped :
                                                              field.ColumnName == lastKnown.ColumnName;
                                                   }
                    ))
                    {
                        // The last-known FieldName instance itself is appended at the end, so
                        // missing fields follow the statement's own fields in last-known order.
                        currentFields.Add(lastKnown);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Builds SELECT text from a descriptor along one of three paths. Custom SQL is returned
        /// unchanged. SQL database interfaces go through SqlComponents and CreateSelectStatement.
        /// Other interfaces get a hand-built statement, but only with exactly one selected table.
        /// Anything else logs an error and returns null.
        /// </summary>
        public static string BuildSelect(DatabaseInterface dbInterface, RecordSetDescriptor recordSetDescriptor, 
                                         int recordCountLimit, out Exception exception, List<ColumnDescriptor> selectedColumns = null)
        {
            exception = null;

            // This check runs before the custom SQL test, so a custom-SQL descriptor with a null
            // SelectedTables list also gets null.
            if(dbInterface == null || recordSetDescriptor == null || recordSetDescriptor.SelectedTables == null)
            {
                _logger.Assert("null parameter");
                return null;
            }


            // The caller's selectedColumns list is cleared first; it is filled only on the SQL
            // path, so custom SQL and text-file sources leave it empty.
            if(selectedColumns != null)
            {
                selectedColumns.Clear();
            }


            // Custom SQL is returned as is; row limit, filter and sort order are not applied to
            // it.
            if(recordSetDescriptor.UseCustomSql)
            {
                return recordSetDescriptor.CustomSql;
            }


            // text file databases can't have aliased tables or columns.
            // JOINs will result in invalid SQL (and in these cases, it is 
            // better to fallback to a simple Select Statement using the 
            // right DataStartQuote and DataEndQuote for the schema)
            if(dbInterface is SqlDatabaseInterface)
            {
                // SqlComponents carries the same kinds of parts the parser produced on load
                // (fields, joins, order by and filter), plus the row limit and the duplicate
                // setting.
                SqlComponents selectComponents = new SqlComponents();
                selectComponents.TopNRows = recordCountLimit;
                selectComponents.AllowDuplicates = recordSetDescriptor.AllowDuplicates;


                // Columns are added to selectedColumns in the same table and column order as their
                // fields are added to selectComponents.Fields.
                foreach(TableDescriptor n in recordSetDescriptor.SelectedTables)
                {
                    TableDescriptorToFields(n, selectComponents.Fields);

                    if(selectedColumns != null && n.Columns != null)
                    {
                        n.Columns.ForEach((column) => {
                            if(column.IsSelected)
                            {
                                selectedColumns.Add(column);
                            }
                        });
                    }
                }


                // custom JOINs
                if(recordSetDescriptor.JoinConditions != null && recordSetDescriptor.JoinConditions.Count > 0)
                {
                    foreach(JoinDescriptor join in recordSetDescriptor.JoinConditions)
                    {
                        // Each join descriptor is converted back to JoinTablesData, with quoted
                        // names from each table's and column's syntax helper.
                        selectComponents.Joins.Add(JoinDescriptorToJoinTablesData(join));
                    }
                }
                // Cartesian JOIN
                else if(recordSetDescriptor.SelectedTables.Count == 1)
                {
                    // With no join conditions, one selected table is sent as a join entry with
                    // only LeftTable set, the same shape LoadTablesAndColumns treats as a
                    // single-table FROM. With several tables and no conditions, no join entry is
                    // added.
                    JoinTablesData joinData = new JoinTablesData();
                    joinData.LeftTable = TableDescriptorToTableName(recordSetDescriptor.SelectedTables[0]);
                    selectComponents.Joins.Add(joinData);
                }


                // SortOrder
                if(recordSetDescriptor.OrderBy != null && recordSetDescriptor.OrderBy.Count > 0)
                {
                    foreach(ColumnDescriptor column in recordSetDescriptor.OrderBy)
                    {
                        SortData sortData = ColumnDescriptorToSortData(column);
                        if(sortData != null)
                        {
                            selectComponents.OrderBy.Add(sortData);
                        }
                    }
                }

                // Filter variables are handed over together with the flag that says whether to
                // replace them; on this path the substitution is left to the interface.
                selectComponents.FilterVariables = recordSetDescriptor.FilterReplacements;
                selectComponents.ReplaceFilterVariables  = recordSetDescriptor.ReplaceFilterVariables;
                selectComponents.Filter = recordSetDescriptor.Filter;
                return dbInterface.CreateSelectStatement(selectComponents, out exception);
            }

            // only one table for text file due to Join incompatibility
            if(recordSetDescriptor.SelectedTables.Count == 1)
            {
                // Reached only for interfaces other than SqlDatabaseInterface, and only with
                // exactly one selected table.
                TableDescriptor selectedTable = recordSetDescriptor.SelectedTables[0];

                var selectStringBuilder = new System.Text.StringBuilder();
                selectStringBuilder.Append("SELECT ");

                // For example, a text-file table with AllowDuplicates false, limit 0, no filter
                // and no sort gives "SELECT DISTINCT * FROM " followed by the table's
                // QuotedEscapedFullName.
                if(!recordSetDescriptor.AllowDuplicates)
                {
                    selectStringBuilder.Append("DISTINCT ");
                }


                // A limit of 0 or less means no TOP clause; e.g. 50 gives "SELECT DISTINCT TOP 50
                // *".
                if(recordCountLimit > 0)
                {
                    selectStringBuilder.Append("TOP ");
                    selectStringBuilder.Append(recordCountLimit.ToString());
                    selectStringBuilder.Append(" ");
                }


                bool firstColumn = true;
                // Text files always select every column, whatever is selected in the model.
                if(dbInterface is TextFileDatabaseInterface)
                {
                    selectStringBuilder.Append("*");
                }
                else if(selectedTable.Columns != null)
                {
                    // Other interfaces list the selected columns, separated by commas, each
                    // written by its QuotedEscapedFullName. A table whose Columns is null falls
                    // back to *.
                    foreach(ColumnDescriptor column in selectedTable.Columns)
                    {
                        if(column.IsSelected)
                        {
                            if(firstColumn)
                            {
                                firstColumn = false;
                            }
                            else
                            {
                                selectStringBuilder.Append(", ");
                            }

                            selectStringBuilder.Append(column.QuotedEscapedFullName);
                        }
                    }
                    
                }
                else
                {
                    selectStringBuilder.Append("*");
                }

                selectStringBuilder.Append(" FROM ");
                selectStringBuilder.Append(selectedTable.QuotedEscapedFullName);

                // filter
                if(!String.IsNullOrWhiteSpace(recordSetDescriptor.Filter))
                {
                    // WHERE is added only for a non-blank filter, and the filter text is inserted
                    // as stored, without being parsed or quoted here.
                    selectStringBuilder.Append(" WHERE ");

                    // Filter variables are substituted into a copy; the stored filter keeps its
                    // placeholders.
                    if(recordSetDescriptor.ReplaceFilterVariables)
                    {
                        var filter = recordSetDescriptor.Filter;
                        recordSetDescriptor.FilterReplacements.DoReplacements(ref filter);
                        selectStringBuilder.Append(filter);
                    }
                    else
                    {
                        selectStringBuilder.Append(recordSetDescriptor.Filter);
                    }
                }


                // order by
                if(recordSetDescriptor.OrderBy != null && recordSetDescriptor.OrderBy.Count > 0)
                {
                    // Each sort column is written by its full quoted name, followed by DESC when
                    // SortDescending is set; ascending columns get no keyword.
                    selectStringBuilder.Append(" ORDER BY ");

                    bool firstOrder = true;
                    foreach(ColumnDescriptor column in recordSetDescriptor.OrderBy)
                    {
                        if(!firstOrder)
                        {
                            selectStringBuilder.Append(", ");
                        }
                        else
                        {
                            firstOrder = false;
                        }

                        selectStringBuilder.Append(column.QuotedEscapedFullName);

                        if(column.SortDescending)
                        {
                            selectStringBuilder.Append(" DESC");
                        }
                    }
                }

                return selectStringBuilder.ToString();
            }

            // Reached for an interface other than SqlDatabaseInterface with zero selected tables
            // or more than one.
            _logger.Error("Do not know how to build Select");
            return null;
        }


        /// <summary>
        /// Builds a parser FieldName for a column from its parent table. It passes the table's
        /// Parent name (or null), the table schema, the table and column names, and the column's
        /// own quote characters. The provider data type is copied onto the result.
        /// </summary>
        public static FieldName ColumnDescriptorToFieldName(ColumnDescriptor column)
        {
            var tableDescriptor = column.Parent as TableDescriptor;
            // column.Parent is read before the null check, so a null column throws instead of
            // returning null.
            if(tableDescriptor == null || column == null)
            {
                _logger.Assert("null parameter");
                return null;
            }


            FieldName field = new FieldName(tableDescriptor.Parent == null? null : tableDescriptor.Parent.Name, 
                                            tableDescriptor.TableSchema,
                                            tableDescriptor.Name, column.Name, 
                                            column.SyntaxHelper.BeginQuote, 
                                            column.SyntaxHelper.EndQuote);
            field.ProviderDataType = column.ProviderDataType;

            // For DB2 tables the schema is also set as the field's schema name so it is written
            // into the qualified name.
            if(tableDescriptor.DB2Rules)
            {
                field.SchemaName = tableDescriptor.TableSchema;
            }

            return field;
        }


        /// <summary>
        /// Wraps the column's FieldName with a direction taken from SortDescending. A column that
        /// cannot be converted gives null, which BuildSelect skips.
        /// </summary>
        public static SortData ColumnDescriptorToSortData(ColumnDescriptor column)
        {
            FieldName field = ColumnDescriptorToFieldName(column);
            if(field == null)
            {
                return null;
            }

            return new SortData(field, (column.SortDescending? SortDirection.Descending : SortDirection.Ascending));
        }


        /// <summary>
        /// Reverses the mapping in JoinTablesDataToJoinConditions. The descriptor's JoinType
        /// becomes JoinMethod and Operator becomes JoinOperator, and tables and columns are
        /// converted to quoted names.
        /// </summary>
        public static JoinTablesData JoinDescriptorToJoinTablesData(JoinDescriptor join)
        {
            if(join == null)
            {
                _logger.Assert("null recordSet");
                return null;
            }


            return new JoinTablesData()
            {
                LeftTable = TableDescriptorToTableName(join.LeftTable),
                LeftField = ColumnDescriptorToFieldName(join.LeftColumn),
                RightTable = TableDescriptorToTableName(join.RightTable),
                RightField = ColumnDescriptorToFieldName(join.RightColumn),
                JoinMethod = join.JoinType,
                JoinOperator = join.Operator
            };
        }


        /// <summary>
        /// Appends a FieldName for each selected column, in column order. Unselected columns are
        /// left out, and a table with no column list adds nothing.
        /// </summary>
        public static void TableDescriptorToFields(TableDescriptor table, List<FieldName> fields)
        {
            if(table == null || fields == null)
            {
                _logger.Assert("null argument");
                return;
            }


            if(table.Columns == null)
            {
                return;
            }


            foreach(ColumnDescriptor column in table.Columns)
            {
                if(column.IsSelected)
                {
                    fields.Add(ColumnDescriptorToFieldName(column));
                }
            }
        }


        /// <summary>
        /// For example, with no Parent and TableSchema "dbo" the qualifier is "dbo". With a Parent,
        /// its Name is used even when TableSchema is set.
        /// </summary>
        public static TableName TableDescriptorToTableName(TableDescriptor table)
        {
            if(table == null)
            {
                _logger.Assert("null table");
                return null;
            }


            // A table's parent name is used as the qualifier when there is one; otherwise a
            // non-blank table schema, else no qualifier.
            TableName tableName = new TableName((table.Parent == null? (String.IsNullOrWhiteSpace(table.TableSchema)? null : table.TableSchema) : table.Parent.Name), 
                                                table.Name, 
                                                table.SyntaxHelper.BeginQuote, 
                                                table.SyntaxHelper.EndQuote);
            return tableName;
        }


        /// <summary>
        /// Writes the connection-specific provider parameters that
        /// ConnectionDataToConnectionDescriptor passes back to the factory on load. If the
        /// connection is not the expected descriptor class for its type, the parameters stay empty.
        /// </summary>
        public static void RecordSetDescriptorToDatabaseSpecificSelectCommandAttributes(RecordSetDescriptor recordSetDescriptor, 
                                                                                        SelectCommandData selectCommandData)
        {
            if(selectCommandData == null || recordSetDescriptor == null)
            {
                _logger.Assert("null parameter");
                return;
            }


            // Provider parameters default to empty; only SAP IDoc and text-file connections supply
            // their own.
            selectCommandData.ProviderParameters = "";

            if(recordSetDescriptor.DbConnectionType == Seagull.Data.Core.ConnectionType.SAPIDocFile)
            {
                SAPIDocFileConnectionDescriptor sapiDocFileConnectionDescriptor = recordSetDescriptor.Connection as SAPIDocFileConnectionDescriptor;

                if(sapiDocFileConnectionDescriptor != null)
                {
                    selectCommandData.ProviderParameters = sapiDocFileConnectionDescriptor.ProviderParametersString;
                }
            }
            else if(recordSetDescriptor.DbConnectionType == Seagull.Data.Core.ConnectionType.TextFile)
            {
                TextFileConnectionDescriptor textFileConnectionDescriptor = recordSetDescriptor.Connection as TextFileConnectionDescriptor;

                if(textFileConnectionDescriptor != null)
                {
                    selectCommandData.ProviderParameters = textFileConnectionDescriptor.ProviderParametersString;
                }
            }
        }


        /// <summary>
        /// Rebuilds setupData from the model. It first makes sure a container is primary, then
        /// converts each top-level child: plain record sets through RecordSetToSetupData and
        /// containers through CreateContainerSetupData. Connections are added as a side effect of
        /// those calls. rootContainer and setupData are used without null checks.
        /// </summary>
        public void RecordSetContainerToSetupData(RecordSetContainer rootContainer, 
                                                  DatabaseSetupData setupData, 
                                                  out Exception exception)
        {
            exception = null;
            // The setup data is rebuilt from scratch, so any connections or record sets already in
            // it are discarded.
            setupData.DatabaseConnections.Clear();
            setupData.RecordSets.Clear();


            // make sure a recordSet is marked as primary
            if(rootContainer.Children.Any((container) => {return container.HasChildren; } ))
            {
                // For example, with children A, B and C, where B and C have children and none is
                // primary, B is marked primary in the model itself. If no child has children,
                // nothing is marked here, and RecordSetToSetupData marks the first saved record
                // set instead.
                if(!rootContainer.Children.Any((container) => {return container.IsPrimary; } ))
                {
                    RecordSetContainer container = rootContainer.Children.FirstOrDefault((cont) => {return cont.HasChildren;});

                    if(container != null)
                    {
                        container.IsPrimary = true;
                    }
                }
            }


            RecordSetData recordSetData;
            MultiRecordSetData containerSetupData;

            foreach(RecordSetContainer container in rootContainer.Children)
            {
                if(container.Descriptor != null)
                {
                    bool addToDatabaseSetupData = false;
                    // Passing false keeps RecordSetToSetupData from adding the record set itself;
                    // the caller adds it once below, which avoids a duplicate entry.
                    recordSetData = RecordSetToSetupData(container.Descriptor, setupData, out exception, addToDatabaseSetupData);
                    if(recordSetData != null)
                    {
                        setupData.RecordSets.Add(recordSetData);
                    }
                }
                else
                {
                    // Containers without a descriptor are serialised recursively. A null result,
                    // when there is no usable first record set, drops the whole container.
                    containerSetupData = CreateContainerSetupData(container, setupData, out exception);
                    if(containerSetupData != null)
                    {
                        setupData.RecordSets.Add(containerSetupData);
                    }
                }
            }       // end: foreach container
        }


        /// <summary>
        /// Serialises one container level, recursing into child containers in the same way
        /// CreateRecordSetContainer reads them back. The first record set is checked only to make
        /// sure the container holds a usable record set; its value is not used further. Child
        /// record sets are converted without being added to setupData.RecordSets, although their
        /// connections may still be added to setupData.
        /// </summary>
        public MultiRecordSetData CreateContainerSetupData(RecordSetContainer container, 
                                                           DatabaseSetupData setupData, 
                                                           out Exception exception)
        {
            exception = null;

            if(container == null)
            {
                _logger.Assert("null parameter");
                return null;
            }


            // get some references
            RecordSetDescriptor firstRecordSetDescriptor = container.FirstRecordSet();
            if(firstRecordSetDescriptor == null || firstRecordSetDescriptor.Connection == null || firstRecordSetDescriptor.Connection.SchemaProvider == null)
            {
                _logger.Assert("missing RecordSet or null property");
                return null;
            }

            // This provider exists only to supply text-file syntax and the operator dictionary for
            // serialising joins; it never opens a connection.
            IDbSchemaProvider schemaProvider = new DbSchemaProviderTextFile(new TextFileClientFactory(null), 
                                                                            new DescriptorFactory(new DefaultSyntaxHelper(ConnectionType.TextFile, "")));


            var multiRecordSetData = new MultiRecordSetData();
            multiRecordSetData.Name = container.Name;
            // Primary comes from the container's IsPrimary, which RecordSetContainerToSetupData
            // may have just set.
            multiRecordSetData.Primary = container.IsPrimary;

            RecordSetData recordSetData;
            MultiRecordSetData childContainerSetupData;
            foreach(RecordSetContainer child in container.Children)
            {
                if(child.Descriptor != null)
                {
                    bool addToDatabaseSetupData = false;
                    recordSetData = RecordSetToSetupData(child.Descriptor, setupData, out exception, addToDatabaseSetupData);
                    if(recordSetData != null)
                    {
                        multiRecordSetData.RecordSets.Add(recordSetData);
                    }
                }
                else
                {
                    childContainerSetupData = CreateContainerSetupData(child, setupData, out exception);
                    if(childContainerSetupData != null)
                    {
                        multiRecordSetData.RecordSets.Add(childContainerSetupData);
                    }
                }
            }


            // Exactly one join is saved in the single Join element; zero or several go to the
            // Joins list, so a container with no joins writes an empty Joins list and
            // CreateRecordSetContainer then logs that there are no join conditions.
            if(container.Joins.Count == 1)
            {
                multiRecordSetData.Join = JoinDescriptorToMultiJoinData(container.Joins[0], schemaProvider);
            }
            else
            {
                if(multiRecordSetData.Joins == null)
                {
                    multiRecordSetData.Joins = new List<JoinData>();
                }

                foreach(JoinDescriptor join in container.Joins)
                {
                    multiRecordSetData.Joins.Add(JoinDescriptorToMultiJoinData(join, schemaProvider));
                }
            }

            return multiRecordSetData;
        }


        /// <summary>
        /// Serialises one record set and its connection. The connection data is looked up by name
        /// in setupData, or created when missing. The connection string is then split into a string
        /// and encrypted credentials, the descriptor becomes RecordSetData, and Primary is set when
        /// no top-level entry is primary yet. When the descriptor cannot be converted it returns
        /// null, and an '@' connection added above stays in setupData.
        /// </summary>
        public RecordSetData RecordSetToSetupData(RecordSetDescriptor recordSetDescriptor, 
                                                  DatabaseSetupData setupData, 
                                                  out Exception exception, bool addToDatabaseSetupData = true)
        {
            exception = null;

            if(recordSetDescriptor == null)
            {
                _logger.Assert("null recordSet");
                return null;
            }

            DatabaseErrorCode errorCode;
            string          errorMessage;
            // Looked up by the name of the descriptor's connection; Connection itself is not
            // null-checked.
            DatabaseConnectionData connectionData = Seagull.Data.XmlSerialization.XmlSerializationUtility.XmlSerializationUtility.GetDatabaseConnectionData(
                                                                                        recordSetDescriptor.Connection.Name, 
                                                                                        setupData.DatabaseConnections, 
                                                                                        "", 
                                                                                        out errorCode, 
                                                                                        out errorMessage);

            // add connection
            if(connectionData == null)
            {
                connectionData = new DatabaseConnectionData();
                connectionData.Name = recordSetDescriptor.Connection.Name;
                connectionData.Type = recordSetDescriptor.Connection.DbConnectionType;
                // Only connections whose name starts with '@' are added to the setup data; others
                // are expected to come from the shared connection store. An empty connection name
                // throws IndexOutOfRangeException here.
                if(connectionData.Name[0] == '@')
                {
                    setupData.DatabaseConnections.Add(connectionData);
                }
            }


            // Credentials are split out of the connection string and stored encrypted in their own
            // field; SetupDataToDescriptors merges them back with
            // GetConnectionStringWithUsernameAndPassword.
            string credentials = null;
            string connectionString = recordSetDescriptor.Connection.ConnectionString;
            DatabaseUtility.GetConnectionStringWithEncryptedCredentials(recordSetDescriptor.Connection.DbConnectionType, 
                                                                        ref connectionString, 
                                                                        ref credentials);
            // The split values are written onto connectionData, whether it was found in setupData
            // or created just above.
            connectionData.ConnectionString = connectionString;
            connectionData.Credentials = credentials;


            // add recordset
            RecordSetData recordSetData = RecordSetDescriptorToRecordSetData(recordSetDescriptor, connectionData, out exception);
            if(recordSetData == null)
            {
                return null;
            }


            // check for one primary recordset
            if(!setupData.RecordSets.Any((recordSet) => {return recordSet.Primary; } ))
            {
                // Callers add entries only after this returns, so the first top-level entry saved
                // gets Primary when no earlier entry has it.
                recordSetData.Primary = true;
            }


            if(addToDatabaseSetupData)
            {
                // Adding by default suits a standalone record set; container serialisation passes
                // false and adds the result itself.
                setupData.RecordSets.Add(recordSetData);
            }

            return recordSetData;
        }


        /// <summary>
        /// Converts a descriptor to its stored form. A non-custom descriptor needs selected tables.
        /// The SELECT text is rebuilt with BuildSelect. Custom SQL is stored with Custom set and
        /// nothing else. Otherwise, table and column aliases are added, along with a last-known
        /// schema covering every column of every selected table. A blank statement returns null.
        /// </summary>
        RecordSetData RecordSetDescriptorToRecordSetData(RecordSetDescriptor recordSetDescriptor, 
                                                         DatabaseConnectionData databaseConnectionData, 
                                                         out Exception exception)
        {
            exception = null;
            
            if(recordSetDescriptor == null || databaseConnectionData == null)
            {
                _logger.Assert("null parameter");
                return null;
            }


            if(!recordSetDescriptor.UseCustomSql)
            {
                // Without custom SQL a record set needs at least one selected table; otherwise it
                // is not saved.
                if(recordSetDescriptor.SelectedTables == null || recordSetDescriptor.SelectedTables.Count == 0)
                {
                    return null;
                }
            }
            
            RecordSetData recordSetData = new RecordSetData();
            recordSetData.Connection = recordSetDescriptor.Connection.Name;
            recordSetData.Name = recordSetDescriptor.Name;
            recordSetData.SelectCommand = new SelectCommandData();


            // DatabaseProvider
            RecordSetDescriptorToDatabaseSpecificSelectCommandAttributes(recordSetDescriptor, recordSetData.SelectCommand);


            // Select Statement string
            DatabaseInterface databaseInterface = DatabaseInterfaceFactory.CreateDatabaseInterface(databaseConnectionData, 
                                                                                                recordSetData.SelectCommand);
            // The interface is created after ProviderParameters are filled in, so the
            // SelectCommand passed to it already carries them.
            if(databaseInterface == null)
            {
                _logger.Assert("CreateDatabaseInterface failed");
                return null;
            }
            // A limit of 0 means no TOP clause on the hand-built path, so statements stored from
            // that path carry no row cap.
            recordSetData.SelectCommand.Command = DbDataTransformer.BuildSelect(databaseInterface, recordSetDescriptor, 
                                                                                0, out exception, null);


            // Custom SQL is saved verbatim because BuildSelect returns CustomSql unchanged;
            // aliases and last-known schema are not stored for it.
            if(recordSetDescriptor.UseCustomSql)
            {
                recordSetData.SelectCommand.Custom = true;
            }
            // Blank text, for example when BuildSelect returns null for a non-SQL interface with
            // several tables, means the record set is not saved.
            if(String.IsNullOrWhiteSpace(recordSetData.SelectCommand.Command))
            {
                _logger.Assert("null Select statement");
                return null;
            }

            if(recordSetDescriptor.UseCustomSql)
            {
                return recordSetData;
            }


            // AliasList stays null unless at least one table or column has an alias, so the
            // reader's null-or-empty check skips it.
            bool containsAlias = recordSetDescriptor.SelectedTables.Any((table) => {return !String.IsNullOrWhiteSpace(table.Alias);});
            // containsColumnAlias also decides below whether column aliases are written, so column
            // aliases are added only when the list has been created here.
            bool containsColumnAlias = recordSetDescriptor.SelectedTables.Any((table) => {return table.Columns !=null && table.Columns.Any((column) => {return !String.IsNullOrWhiteSpace(column.Alias);});});
            if(containsAlias || containsColumnAlias)
            {
                recordSetData.AliasList = new List<AliasData>();
            }

           // index Alias
            if(containsAlias)
            {
                foreach(var n in recordSetDescriptor.SelectedTables)
                {
                    if(!String.IsNullOrWhiteSpace(n.Alias))
                    {
                        // A table alias stores the table's plain Name as Target, which
                        // AliasDataToRecordSetDescriptor passes straight to FindTable.
                        recordSetData.AliasList.Add(new AliasData() 
                                                         {  Name = n.Alias, 
                                                            Target = n.Name,
                                                            Type = AliasType.Table });
                    }
                }
            }



            // fill LastKnownSchemaFieldList
            recordSetData.LastKnownSchemaFieldList = new List<FieldData>();

            // Every column of every selected table is recorded, selected or not. Each is named by
            // its record-set-parented quoted name, so CreateFieldNamesFromLastKnownSchema can
            // parse table and column back out.
            foreach(TableDescriptor t in recordSetDescriptor.SelectedTables)
            {
                if(t.Columns != null)
                {
                    foreach(ColumnDescriptor c in t.Columns)
                    {
                        // Only the last segment of the .NET type name is stored, e.g.
                        // "System.String" becomes "String"; LastKnownSchemaToRecordSetDescriptor
                        // prepends "System." when reading it back. A null DotNetType throws here.
                        string[] dotNetTypeComponents = c.DotNetType.Split('.');
                        recordSetData.LastKnownSchemaFieldList.Add(new FieldData() { Name = c.QuotedEscapedRecordSetParentedName,
                                                                                     Type = (dotNetTypeComponents.Length > 0? dotNetTypeComponents[dotNetTypeComponents.Length - 1] : "")});

                        // alias
                        if(containsColumnAlias && !String.IsNullOrWhiteSpace(c.Alias))
                        {
                            // A column alias targets the quoted table-and-column name, which
                            // AliasDataToRecordSetDescriptor parses with ParseFieldName.
                            recordSetData.AliasList.Add(new AliasData() 
                                                         {  Name = c.Alias, 
                                                            Target = c.QuotedEscapedParentChildName,
                                                            Type = AliasType.Column });
                        }
                    }
                }
            }


            return recordSetData;
        }


        /// <summary>
        /// Writes a container join as text: the left column, a space, the operator text, a space,
        /// then the right column. Both column names are produced with the text-file syntax helper,
        /// which is why AddContainerJoinCondition reparses them with text-file quotes. The
        /// descriptor's columns are changed temporarily and restored before returning.
        /// </summary>
        JoinData JoinDescriptorToMultiJoinData(JoinDescriptor joinDescriptor, IDbSchemaProvider schemaProvider)
        {
            if(joinDescriptor == null || schemaProvider == null)
            {
                _logger.Assert("null input parameter");
                return null;
            }


            JoinData joinData = new JoinData();
            // The join type is stored apart from the condition text and is read back as
            // joinData.Type.
            joinData.Type = joinDescriptor.JoinType;


            // The join condition is always written with the text-file syntax helper so stored
            // conditions use one quoting style whatever the column's source; the originals are
            // restored below, and an exception between the swap and the restore would leave both
            // columns on the text-file helper.
            ISyntaxHelper originalFileNameSpace = joinDescriptor.LeftColumn.SyntaxHelper;
            ISyntaxHelper originalSapiDocNameSpace = joinDescriptor.RightColumn.SyntaxHelper;
            joinDescriptor.LeftColumn.SyntaxHelper = schemaProvider.SyntaxHelper;
            joinDescriptor.RightColumn.SyntaxHelper = schemaProvider.SyntaxHelper;


            // _scratchBuilder is an instance field reused by every call, so one transformer must
            // not build join conditions on two threads at once.
            _scratchBuilder.Clear();

            // A column whose table belongs to a named record set is written with its
            // record-set-qualified name, because the container join is resolved later through
            // FindRecordSet on that record-set name.
            if(joinDescriptor.LeftTable.ParentRecordSet != null && !String.IsNullOrWhiteSpace(joinDescriptor.LeftTable.ParentRecordSet.Name))
            {
                _scratchBuilder.Append(joinDescriptor.LeftColumn.QuotedEscapedRecordSetParentedName);
            }
            else
            {
                _scratchBuilder.Append(joinDescriptor.LeftColumn.QuotedEscapedFullName);
            }
            _scratchBuilder.Append(" ");
            // The operator text comes from the schema provider's dictionary; an operator absent
            // from it throws KeyNotFoundException.
            _scratchBuilder.Append(schemaProvider.DbOperatorDictionary[joinDescriptor.Operator]);
            _scratchBuilder.Append(" ");
            if(joinDescriptor.RightTable.ParentRecordSet != null && !String.IsNullOrWhiteSpace(joinDescriptor.RightTable.ParentRecordSet.Name))
            {
                _scratchBuilder.Append(joinDescriptor.RightColumn.QuotedEscapedRecordSetParentedName);
            }
            else
            {
                _scratchBuilder.Append(joinDescriptor.RightColumn.QuotedEscapedFullName);
            }

            joinData.Condition = _scratchBuilder.ToString();


            joinDescriptor.LeftColumn.SyntaxHelper = originalFileNameSpace;
            joinDescriptor.RightColumn.SyntaxHelper = originalSapiDocNameSpace;

            return joinData;
        }
    }       // end: class DbDataTransformer
}       // end: namespace TorraTia.DataAccess
