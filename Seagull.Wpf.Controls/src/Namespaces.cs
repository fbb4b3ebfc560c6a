// Namespaces of this library that callers import without using a type from them.
namespace Seagull.Wpf.Controls.Commands
{
	internal static class NamespaceMarker
	{
	}
}

namespace Seagull.Wpf.Controls.Events
{
	internal static class NamespaceMarker
	{
	}
}

namespace Seagull.Wpf.Controls.Views
{
	internal static class NamespaceMarker
	{
	}
}
