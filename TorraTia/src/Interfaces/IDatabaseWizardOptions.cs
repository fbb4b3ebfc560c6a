using System.Collections.Generic;
using TorraTia.Model;
using Seagull.Data.Core;
using Seagull.Data.TextFileClient;
using Seagull.Framework.Collections;

namespace TorraTia.Interfaces
{
	/// <summary>
	/// State for the setup wizard, with one prepared record set for each connection type.
	/// </summary>
	public interface IDatabaseWizardOptions : IDatabaseRecordSetFactory
	{
		ConnectionType SelectedConnectionType { get; set; }

		/// <summary>
		/// The record set that is currently chosen.
		/// </summary>
		RecordSetDescriptor SelectedRecordSet { get; set; }

		RecordSetDescriptor AccessRecordSet { get; }

		RecordSetDescriptor DB2RecordSet { get; }

		RecordSetDescriptor ExcelRecordSet { get; }

		RecordSetDescriptor InformixRecordSet { get; }

		RecordSetDescriptor OleDbRecordSet { get; }

		RecordSetDescriptor ODBCRecordSet { get; }

		RecordSetDescriptor OracleRecordSet { get; }

		RecordSetDescriptor SAPIDocRecordSet { get; set; }

		RecordSetDescriptor SqlServerRecordSet { get; }

		RecordSetDescriptor TextFileRecordSet { get; }

		RecordSetDescriptor UDLRecordSet { get; }

		List<TableDescriptor> LoadedTables { get; set; }

		/// <summary>
		/// Selects how the wizard runs.
		/// </summary>
		WizardRunMode RunMode { get; set; }

		string OriginalPath { get; set; }

		/// <summary>
		/// Cap on the number of rows read when results are shown.
		/// </summary>
		int RecordCountLimit { get; }

		bool ClientSupportsSAP { get; set; }

		List<SAPIDocTypeDefinition> SAPIDocTypeDefinitions { get; set; }

		EditSAPIDocTypesEventHandler SAPTypeEditHandler { get; set; }

		/// <summary>
		/// Holds extra settings in a dynamic dictionary.
		/// </summary>
		DynamicConcurrentDictionary CustomSettings { get; set; }

		ListSAPIDocSegmentDescriptionsHandler SAPMasterDescriptionsHandler { get; set; }

		string SAPFileLocation { get; set; }

		string DatabaseConnectionsPath { get; set; }

		/// <summary>
		/// Used to clear properties that can trigger InvalidOperations in the singleton setups.
		/// </summary>
		void Reset();

		/// <summary>
		/// Indicates to reset setup should continue on with a previously initialized wizard
		/// </summary>
		/// <returns>true if the setup should continue using the previously initiliazed values</returns>
		bool PreservePreviousValues();

		/// <summary>
		/// Supplies an already prepared analyzer for text files.
		/// </summary>
		void PreloadTextAnalyzer(TextFileAnalyzer analyzer);
	}
}
