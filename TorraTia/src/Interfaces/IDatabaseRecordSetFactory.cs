/*
 * Creates the record set descriptors, containers and connection descriptors that the dialogs work
 * with, chosen by ConnectionType.
 */
using TorraTia.Model;
using Seagull.Data.Core;

namespace TorraTia.Interfaces
{
	public interface IDatabaseRecordSetFactory
	{
		RecordSetDescriptor CreateRecordSetDescriptor(ConnectionType typeOfConnection);
		
		/// <summary>
		/// Returns a blank record set of the specified type
		/// </summary>
		RecordSetDescriptor CreateBlankRecordSet(ConnectionType typeOfConnection = ConnectionType.None);
		
		RecordSetContainer CreateRecordSetContainer(RecordSetDescriptor descriptor, RecordSetContainer parent);
		
		/// <summary>
		/// Containers can be built from a descriptor or from a name, each placed under a given
		/// parent.
		/// </summary>
		RecordSetContainer CreateRecordSetContainer(string name, RecordSetContainer parent);
		
		/// <summary>
		/// Both strings default to null and deferInitialization defaults to false, so only the
		/// connection type is required.
		/// </summary>
		IDatabaseConnectionDescriptor CreateConnectionDescriptor(ConnectionType typeOfConnection, string connectionString = null, string providerParametersString = null, bool deferInitialization = false);
		
		IDatabaseConnectionDescriptor CopyConnection(IDatabaseConnectionDescriptor connectionDescriptor);
	}
}
