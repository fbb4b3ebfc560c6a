namespace Seagull.Services.Integration.Management
{
    /// <summary>
    /// Member names match the states of System.Threading.Tasks.TaskStatus.
    /// </summary>
    public enum ActionStatus
    {
        Created,
		WaitingForActivation,
		WaitingToRun,
		Running,
		WaitingForChildrenToComplete,
		RanToCompletion,
		Canceled,
		Faulted,
    }
}
