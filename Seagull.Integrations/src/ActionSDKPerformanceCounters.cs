namespace Seagull.Integrations
{
	/// <summary>
	/// It is important to maintain the consistency of the performance counters using our pc naming
	/// standards. For example, if multiple IntegrationActions are used within an IntegrationTask and
	/// we use different values for .Total and .Average then the performance counters created and
	/// populated with data cannot be compared since they use different names. 
	/// </summary>
	internal static class ActionSDKPerformanceCounters
	{
		internal static string ActionRunTime = "ActionRunTime";
		internal static string ActionExecutions = "ActionExecutions";
		internal static string ActionErrors = "ActionErrors";
		internal static string ActionErrorCountSinceStart = "ActionErrorCountSinceStart";
		internal static string ExecutingWebRequests = "ExecutingWebRequests";
	}
}
