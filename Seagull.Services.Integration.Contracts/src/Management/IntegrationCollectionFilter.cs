namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// All is 0, so an unset filter means every integration.
    /// </summary>
    public enum IntegrationCollectionFilter
    {
        All = 0,
        Running,
        Stopped,
        Errors,
        /// <summary>The service's name for Errors: actions with errors since their start.</summary>
        FailedActions = Errors,
        /// <summary>The service's name for Stopped: actions that have not failed.</summary>
        StatusStopped = Stopped,
        /// <summary>Actions whose status is failed.</summary>
        StatusFail = 4
    }
}
