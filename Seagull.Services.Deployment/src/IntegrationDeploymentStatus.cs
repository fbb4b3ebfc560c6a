/*
 * Deployment outcome. Scheduled is 0, so an unset Status reads Scheduled.
 */
namespace Seagull.Services.Deployment
{
    public enum IntegrationDeploymentStatus
    {
        Scheduled,
        Failed,
        Success
    }
}
