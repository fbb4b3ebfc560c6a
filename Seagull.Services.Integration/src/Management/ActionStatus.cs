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
		// The names the management UI (001) reads; the service's statuses stay 0 to 7 above.
		Run = Running,
		Completed = RanToCompletion,
		Aborted = Canceled,
		Waiting = WaitingToRun,
		WaitAllWaiting = WaitingForChildrenToComplete,
		Starting = Faulted + 1,
		Stopping,
		Stopped,
		Updated,
    }
}
