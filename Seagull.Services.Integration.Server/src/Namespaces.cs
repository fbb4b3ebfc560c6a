// The namespaces named by using lines of IntegrationService.cs; nothing else declares them.
namespace BtSystem.Interfaces.Objects
{
}

namespace Seagull.Configuration.Setup
{
}
