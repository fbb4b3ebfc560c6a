/*
 * Choices for filtering the integration list by run state.
 */
using System.ServiceModel;

namespace Seagull.Services.Integration.Contracts.Management
{
    public enum IntegrationCollectionStatusFilter
    {
        All,
        Running,
        Stopped,
        Errors,
    }
}
