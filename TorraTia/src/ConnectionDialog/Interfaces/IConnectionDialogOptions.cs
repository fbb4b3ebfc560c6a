/*
 * Declares the state and operations a connection dialog works against. The state covers a numbered
 * collection of connection items, a root record set container, query prompts and SAP settings. Its
 * methods add, remove, rename and replace record sets and connections. It extends
 * IDatabaseRecordSetFactory, so the same object also creates the descriptors and containers it
 * manages.
 */
using System.Collections.Generic;
using TorraTia.ConnectionDialog.Model;
using TorraTia.ConnectionDialog.ViewModels;
using TorraTia.Interfaces;
using TorraTia.Model;
using Seagull.Data.Core;

namespace TorraTia.ConnectionDialog.Interfaces
{
	internal interface IConnectionDialogOptions : IDatabaseRecordSetFactory
	{
		NumericNamedCollection<IConnectionItem> AvailableConnections { get; }

		RecordSetContainer RecordSetContainerRoot { get; }

		List<QueryPromptInfo> QueryPrompts { get; set; }
		
		bool QueryPromptMode { get; set; }
		
		string DatabaseConnectionsPath { get; set; }
		
		bool ClientSupportsSAP { get; set; }
		
		List<SAPIDocTypeDefinition> SAPIDocTypeDefinitions { get; set; }
		
		EditSAPIDocTypesEventHandler SAPTypeEditHandler { get; set; }
		
		ListSAPIDocSegmentDescriptionsHandler SAPMasterDescriptionsHandler { get; set; }

		string SAPFileLocation { get; set; }

		int RecordCountLimit { get; }

		void InitializeRecordSets(RecordSetContainer containerRoot, List<FieldNameChange> fieldsInUse);
		
		void AddRecordSet(RecordSetContainer parentContainer, RecordSetDescriptor recordSet);
		
		int RemoveRecordSet(RecordSetContainer parentContainer, RecordSetDescriptor recordSet, bool reparentSingle);
		
		/// <summary>
		/// Returns a nullable bool, as RenameConnection does, so callers must handle null as a
		/// third outcome alongside true and false.
		/// </summary>
		bool? RenameRecordSet(RecordSetDescriptor recordSet, string newName);
		
		void ReplaceRecordSet(RecordSetDescriptor oldRecordSet, RecordSetDescriptor newRecordSet);
		
		void RenameRecordSetQueryPrompts(string oldName, string newName);
		
		RecordSetContainer GetFirstMultiRecordSetContainer();

		bool IsTableAliasInUse(TableDescriptor tableToTest);

		void InitializeConnections(List<IDatabaseConnectionDescriptor> connectionList);

		/// <summary>
		/// isNewCreation defaults to false when omitted.
		/// </summary>
		IConnectionItem AddConnection(IDatabaseConnectionDescriptor connection, bool isNewCreation = false);

		bool? RenameConnection(IConnectionItem item, string displayName);

		List<IConnectionItem> GetConnectionsOfType(ConnectionType typeOfConnection);

		IConnectionItem GetConnectionFromDisplayName(string displayName);

		IConnectionItem GetConnectionFromName(string name);

		List<string> GetInUseConnectionNames();

		/// <summary>
		/// reserve defaults to true, so a call without an argument passes true.
		/// </summary>
		int NextConnectionId(bool reserve = true);

		/// <summary>
		/// Fills a list supplied by the caller instead of returning a new one.
		/// </summary>
		void GetFieldNameUpdates(List<FieldNameChange> updates);
	}
}
