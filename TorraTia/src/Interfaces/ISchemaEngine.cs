/*
 * Declares the contract for a schema engine that works with connection descriptors and record
 * sets. It covers testing connections, listing databases, tables, columns and foreign keys,
 * fetching data, generating SELECT text and setup-data XML, and comparing or merging record sets.
 * Most members return a bool or a result object and report failure detail through an out
 * Exception. That Exception is pinned to System.Exception by the alias above.
 */
using System.Collections.Generic;
using System.Data;

using TorraTia.Model;

using Exception = System.Exception;

namespace TorraTia.Interfaces
{
    public interface ISchemaEngine
    {

        #region Properties

        #endregion

        #region Functions

        /// <summary>
        /// raiseAssert defaults to true, so only callers that pass false change that behaviour.
        /// </summary>
        bool TestConnection( IDatabaseConnectionDescriptor connectionDescriptor, out Exception error, bool raiseAssert = true );       
        /// <summary>
        /// testSelectRights has no default, so every caller must choose it.
        /// </summary>
        bool ListDatabases( IDatabaseConnectionDescriptor connectionDescriptor, out List<string> databases, out Exception error, bool testSelectRights );
        bool ListTables( IDatabaseConnectionDescriptor connectionDescriptor, out List<TableDescriptor> tables, out Exception error );
        /// <summary>
        /// Unlike its neighbours, it takes no connection and no error out-parameter; it works only
        /// between two in-memory table lists.
        /// </summary>
        bool CopyMissingTableAttributes( List<TableDescriptor> loadedTables, List<TableDescriptor> selectedTables );
        /// <summary>
        /// No column list is returned, so the tables argument is the only data passed in besides
        /// the connection.
        /// </summary>
        bool ListColumns( IDatabaseConnectionDescriptor connectionDescriptor, List<TableDescriptor> tables, out Exception error );
        bool UpdateColumns( IDatabaseConnectionDescriptor connectionDescriptor, List<TableDescriptor> tables, out Exception error );
        bool ListForeignKeys( IDatabaseConnectionDescriptor connectionDescriptor, List<TableDescriptor> tables, out Exception error );
        DataTable LoadDatabaseDataTypes( IDatabaseConnectionDescriptor connectionDescriptor, out Exception error );

        DataTable GetPreviewData( IDatabaseConnectionDescriptor connectionDescriptor, TableDescriptor table, int numberOfRows, out Exception error );
        DataTable GetData( IDatabaseConnectionDescriptor connectionDescriptor, string selectStatement, out Exception error );
        /// <summary>
        /// recordCountLimit also appears on GenerateSelect, so both take a row cap.
        /// </summary>
        DataTable GetDataExtended( RecordSetDescriptor recordSetDescriptor, bool aliasNames, bool trimFixedWidthColumns, int recordCountLimit, out Exception error );
        DataTable GetMultiDatabaseData( RecordSetContainer recordSetContainer, bool aliasNames, out Exception error );

        /// <summary>
        /// selectedColumns is optional and defaults to null.
        /// </summary>
        string GenerateSelect( RecordSetDescriptor recordSetDescriptor, int recordCountLimit, List<ColumnDescriptor> selectedColumns = null );
        bool AutoGenerateJoins( List<TableDescriptor> leftTables, List<TableDescriptor> rightTables, out List<JoinDescriptor> joins );
        string GenerateDatabaseSetupDataXml( RecordSetDescriptor recordSet, out Exception exception );
        /// <summary>
        /// This overload takes a whole container instead of a single record set.
        /// </summary>
        string GenerateDatabaseSetupDataXml( RecordSetContainer containerRoot, out Exception exception );
        bool ParseSetupDataXml( string setupDataXml, IDatabaseRecordSetFactory factory, List<IDatabaseConnectionDescriptor> connections, RecordSetContainer containerRoot );

        bool TransformCustomSelect( RecordSetDescriptor recordSetDescriptor );
        /// <summary>
        /// The RecordSetComparison result separates parameter, connection, type, format and schema
        /// outcomes.
        /// </summary>
        RecordSetComparison CompareRecordSets( RecordSetDescriptor oldRecordSet, RecordSetDescriptor newRecordSet ); 
        void MergeRecordSets( RecordSetDescriptor oldRecordSet, RecordSetDescriptor newRecordSet );

        bool SAPIDocConnectionToRecordSet( ISAPIDocFileConnectionDescriptor connection, RecordSetDescriptor recordSet, List<SAPIDocField> selected );

        bool HasAceOrJetSupport();
        string GetPreferredAceOrJetProvider();

        #endregion

    }
}
