// Namespaces of this library that the program imports without using a type from them.
namespace Maestro.Library.Configuration
{
    internal static class NamespaceMarker
    {
    }
}

namespace Maestro.Library.UserPreferences
{
    internal static class NamespaceMarker
    {
    }
}

namespace Maestro.Library.DataServices
{
    internal static class NamespaceMarker
    {
    }
}
