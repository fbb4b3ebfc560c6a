/*
 * Pairs a relative path with the text shown for it; the constructor sets both, and both stay
 * writable afterwards.
 */
namespace Seagull.Web.BarTender.PrintPortal
{
    public class BreadcrumbItem
    {
        public string RelativePath { get; set; }
        public string DisplayName { get; set; }

        public BreadcrumbItem(string relativePath, string displayName)
        {
            this.RelativePath = relativePath;
            this.DisplayName = displayName;
        }
    }
}
