using Seagull.Security;

namespace Seagull.Repository
{
    /// <summary>
    /// The print permissions a library listing checks: printing a draft (unpublished) or a final (published) document.
    /// </summary>
    internal static class PlotterSecurityNames
    {
        public const SecurityPermission None = SecurityPermission.None;
        public const SecurityPermission PlotDraft = SecurityPermission.BarTender_PrintUnpublishedLabelFormats;
        public const SecurityPermission PlotFinal = SecurityPermission.BarTender_PrintPublishedLabelFormats;
    }
}
