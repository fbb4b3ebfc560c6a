/*
 * Delegate for listing SAP IDoc segment descriptions, given a sender and arguments.
 */
using System.Data.Common;

namespace TorraTia
{
	public delegate void ListSAPIDocSegmentDescriptionsHandler(object sender, SAPIDocSegmentDescriptionEventArgs e);
}
