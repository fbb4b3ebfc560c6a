/*
 * A Deployment aimed at one target server, which defaults to "localhost".
 */
namespace Seagull.Services.Deployment
{
    public class IntegrationDeployment : Deployment
    {
        public IntegrationDeployment()
        {
            TargetServer = "localhost";
        }

        public string TargetServer { get; set; }
    }
}
