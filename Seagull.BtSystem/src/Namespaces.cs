namespace Seagull.BtSystem.Strings
{
    /// <summary>Namespace of the product's string helpers, named by the callers' using lines.</summary>
    internal static class StringsNamespace
    {
    }
}

namespace Seagull.BtSystem.Security
{
    /// <summary>Namespace of the product's security types, named by the callers' using lines.</summary>
    internal static class SecurityNamespace
    {
    }
}

namespace Seagull.BtSystem.SecurityProviders
{
    /// <summary>Namespace of the product's security providers, named by the callers' using lines.</summary>
    internal static class SecurityProvidersNamespace
    {
    }
}
