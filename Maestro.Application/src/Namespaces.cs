// Namespaces the program's files import without using a type from them.
namespace Seagull.Framework.Setup
{
    internal static class NamespaceMarker
    {
    }
}

namespace Seagull.Framework.IO
{
    internal static class NamespaceMarker
    {
    }
}

namespace BtSystem.Reprint.Support
{
    internal static class NamespaceMarker
    {
    }
}

namespace BtSystem.Configuration
{
    internal static class NamespaceMarker
    {
    }
}

namespace BTS.Client
{
    internal static class NamespaceMarker
    {
    }
}
