namespace Seagull.Services.PrintScheduler.Server.Data
{
    #region EngineVisibility enumeration
    /// <summary>
    /// Specifies the visibility level of a BarTender Automation engine.
    /// </summary>
    public enum EngineVisibility
    {
        /// <summary>The application's window will not be visible to the user.</summary>
        None = 0,

        /// <summary>The application's main form will be visible to the user.</summary>
        All = 1,

        /// <summary>Only interactive dialogs will be visible to the user.</summary>
        InteractiveDialogs = 2,

        /// <summary>
        /// The label document dialog that appears when a label document is first opened
        /// will be visible to the user; all other windows will be silenced.
        /// </summary>
        StartingLabelDialogOnly = 3
    }
    #endregion EngineVisibility enumeration
}
