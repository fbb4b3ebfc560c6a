using System;

namespace TorraTia
{
    /// <summary>
    /// Handed to the host's editor of SAP IDoc types (EditSAPIDocTypesEventHandler).
    /// </summary>
    public class SAPIDocTypeEditEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Handed to the host's lister of SAP IDoc segment descriptions (ListSAPIDocSegmentDescriptionsHandler).
    /// </summary>
    public class SAPIDocSegmentDescriptionEventArgs : EventArgs
    {
    }
}
