/*
 * A public class with only an empty constructor.
 */
using Microsoft.Win32;

namespace Seagull.IntegrationUI.Management
{
    public class RegistrySupport
    {
        public RegistrySupport()
        {

        }
    }
}
