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
        Errors
    }
}
