/*
 * Lists the states an integration action passes through, from Created (0) to Faulted (7).
 */
namespace Seagull.Services.Integration.Contracts.Management
{
    public enum IntegrationActionStatus
    {
        Created = 0,
        WaitingForActivation,
        WaitingToRun,
        Running,
        WaitingForChildrenToComplete,
        RanToCompletion,
        Canceled,
        Faulted
    }
}
