/*
 * Holds the pack URI prefix for images in this assembly.
 */
namespace TorraTia.Utility
{
    internal static class ImageLocator
    {
        public const string ImagePath = "pack://application:,,,/TorraTia;component/Resources/Images/";
    }
}
