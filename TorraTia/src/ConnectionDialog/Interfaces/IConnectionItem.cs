/*
 * Pairs a numerically named identifier with its database connection descriptor and connection
 * type.
 */
using TorraTia.Interfaces;
using Seagull.Data.Core;

namespace TorraTia.ConnectionDialog.Interfaces
{
	internal interface IConnectionItem : INumericNamedIdentifier
	{
		IDatabaseConnectionDescriptor Connection { get; }

		ConnectionType DbConnectionType { get; }

		bool WasSharingEnabled { get; set; }

		void PropagateChanges();
	}
}
