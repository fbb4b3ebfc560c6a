// Namespaces of this library that callers import without using a type from them.
namespace Seagull.Wpf.Utilities
{
    /// <summary>Named by a caller's alias (using Selection = Seagull.Wpf.Utilities.Selection).</summary>
    public static class Selection
    {
    }
}

namespace Seagull.Wpf.BindingMarkup
{
    internal static class NamespaceMarker
    {
    }
}

namespace Seagull.Wpf.Mvvm.Framework
{
    internal static class NamespaceMarker
    {
    }
}

namespace Seagull.Wpf.Mvvm.Interfaces
{
    internal static class NamespaceMarker
    {
    }
}

namespace Seagull.Wpf.Mvvm.ViewModel
{
    internal static class NamespaceMarker
    {
    }
}
