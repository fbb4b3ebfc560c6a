// Namespaces the module's files import without using a type from them.
namespace Seagull.Common
{
    internal static class NamespaceMarker
    {
    }
}

namespace Seagull.Framework.Wpf.Mvvm.Screen
{
    internal static class NamespaceMarker
    {
    }
}
