namespace Seagull.Services.Integration.Management
{
    /// <summary>
    /// Chooses how an integration file is deployed relative to one already present.
    /// </summary>
    public enum DeployMethod
    {
        Replace,
        Update,
        New,
        Queued,
        Overwrite,
        // No method yet: the deployment has not answered.
        Invalid = -1,
        None = Invalid,
        NeverExecuted = Invalid,
    }
}
