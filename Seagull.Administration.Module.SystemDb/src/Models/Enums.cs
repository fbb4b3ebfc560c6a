namespace Seagull.Administration.Module.SystemDb.Models
{
    /// <summary>
    /// Whether the System Database answers.
    /// </summary>
    public enum ConnectionStatus
    {
        NotConnected,
        Connected
    }

    /// <summary>
    /// Result of the last maintenance run (Passed and Failed are the same values as Success and Failure).
    /// </summary>
    public enum RunStatus
    {
        Success,
        Failure,
        InProgress,
        Passed = Success,
        Failed = Failure
    }
}
