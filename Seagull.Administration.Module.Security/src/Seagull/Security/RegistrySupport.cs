/*
 * Holds the registry key path and value name that locate the shared security file directory.
 */
namespace Seagull.Security
{
    public class RegistrySupport
    {
        public const string KeySecurityCenter = @"SOFTWARE\Seagull Scientific\Security Center";
        public const string SharedFileDir = "Shared File Directory";
    }
}
