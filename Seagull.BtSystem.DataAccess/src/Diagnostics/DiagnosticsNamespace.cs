namespace Seagull.BtSystem.DataAccess.Diagnostics
{
    /// <summary>Namespace of the data layer's diagnostics, named by its callers' using lines.</summary>
    internal static class DiagnosticsNamespace
    {
    }
}
