namespace Seagull.Repository
{
    internal static class StringExtensions
    {
        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}

// Namespaces that files of this part import; nothing in them is called.
namespace Seagull.Repository.Extensions { internal static class NamespaceMarker { } }
namespace Seagull.Repository.Logging { internal static class NamespaceMarker { } }
namespace Seagull.Repository.Internal { internal static class NamespaceMarker { } }

namespace Seagull.Repository.Annotations
{
    /// <summary>
    /// Marks a type or member that is used only through reflection or serialization.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.All)]
    internal sealed class UsedImplicitlyAttribute : System.Attribute
    {
    }
}
