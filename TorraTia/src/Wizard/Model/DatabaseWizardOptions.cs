using System.Collections.Generic;
using Seagull.Data.Core;
using Seagull.Data.TextFileClient;
using Seagull.Framework.Collections;
using TorraTia.Interfaces;
using TorraTia.Model;

namespace TorraTia.Wizard.Model
{
    /// <summary>
    /// What the connection wizard's pages share: the run mode, the chosen connection type, one record set for each
    /// type (made when first asked for, so that going back to a page keeps what was entered), the chosen record
    /// set and its tables, and the host's SAP IDoc settings.
    /// </summary>
    internal class DatabaseWizardOptions : ConfigurationFactoryBase, IDatabaseWizardOptions
    {
        private readonly Dictionary<ConnectionType, RecordSetDescriptor> _recordSets = new Dictionary<ConnectionType, RecordSetDescriptor>();

        public ConnectionType SelectedConnectionType { get; set; }

        private RecordSetDescriptor _selectedRecordSet;

        /// <summary>
        /// In an edit or replacement, the record set chosen is the one the pages of its type edit.
        /// </summary>
        public RecordSetDescriptor SelectedRecordSet
        {
            get { return _selectedRecordSet; }
            set
            {
                _selectedRecordSet = value;
                if (value != null && value.Connection != null && PreservePreviousValues())
                    _recordSets[value.Connection.DbConnectionType] = value;
            }
        }

        public RecordSetDescriptor AccessRecordSet { get { return RecordSetOf(ConnectionType.Access); } }

        public RecordSetDescriptor DB2RecordSet { get { return RecordSetOf(ConnectionType.DB2); } }

        public RecordSetDescriptor ExcelRecordSet { get { return RecordSetOf(ConnectionType.Excel); } }

        public RecordSetDescriptor InformixRecordSet { get { return RecordSetOf(ConnectionType.Informix); } }

        public RecordSetDescriptor OleDbRecordSet { get { return RecordSetOf(ConnectionType.OLEDB); } }

        public RecordSetDescriptor ODBCRecordSet { get { return RecordSetOf(ConnectionType.ODBC); } }

        public RecordSetDescriptor OracleRecordSet { get { return RecordSetOf(ConnectionType.Oracle); } }

        public RecordSetDescriptor SAPIDocRecordSet
        {
            get { return RecordSetOf(ConnectionType.SAPIDocFile); }
            set { _recordSets[ConnectionType.SAPIDocFile] = value; }
        }

        public RecordSetDescriptor SqlServerRecordSet { get { return RecordSetOf(ConnectionType.SqlServer); } }

        public RecordSetDescriptor TextFileRecordSet { get { return RecordSetOf(ConnectionType.TextFile); } }

        public RecordSetDescriptor UDLRecordSet { get { return RecordSetOf(ConnectionType.UDL); } }

        public List<TableDescriptor> LoadedTables { get; set; }

        public WizardRunMode RunMode { get; set; }

        public string OriginalPath { get; set; }

        public int RecordCountLimit
        {
            get { return 10000; }
        }

        public bool ClientSupportsSAP { get; set; }

        public List<SAPIDocTypeDefinition> SAPIDocTypeDefinitions { get; set; }

        public EditSAPIDocTypesEventHandler SAPTypeEditHandler { get; set; }

        public DynamicConcurrentDictionary CustomSettings { get; set; }

        public ListSAPIDocSegmentDescriptionsHandler SAPMasterDescriptionsHandler { get; set; }

        public string SAPFileLocation { get; set; }

        public string DatabaseConnectionsPath { get; set; }

        /// <summary>
        /// The text file analyzer the host prepared, for the text file pages.
        /// </summary>
        public TextFileAnalyzer TextAnalyzer { get; private set; }

        /// <summary>
        /// Forgets the record sets, the choice and the loaded tables of an earlier run.
        /// </summary>
        public void Reset()
        {
            _recordSets.Clear();
            SelectedRecordSet = null;
            LoadedTables = null;
            OriginalPath = null;
        }

        /// <summary>
        /// An edit or replacement goes on from the record set it was given; a new connection starts afresh.
        /// </summary>
        public bool PreservePreviousValues()
        {
            return RunMode != WizardRunMode.NewConnection && RunMode != WizardRunMode.NewSelectedConnectionOnly;
        }

        public void PreloadTextAnalyzer(TextFileAnalyzer analyzer)
        {
            TextAnalyzer = analyzer;
        }

        private RecordSetDescriptor RecordSetOf(ConnectionType type)
        {
            RecordSetDescriptor recordSet;
            if (!_recordSets.TryGetValue(type, out recordSet))
            {
                recordSet = CreateRecordSetDescriptor(type);
                _recordSets[type] = recordSet;
            }
            return recordSet;
        }
    }
}
