using System.Drawing;

namespace Seagull.Drawing.Imaging
{
    /// <summary>
    /// Thumbnail Generator interface
    /// </summary>
    public interface IThumbnailGenerator
    {
        /// <summary>
        /// Gets the thumbnail image.
        /// </summary>
        /// <param name="filePath">The file path or file name.</param>
        /// <param name="backgroundColor">The background color.</param>
        /// <param name="thumbnailSize">Size of the thumbnail.</param>
        Bitmap GetThumbnailImage(string filePath, Color backgroundColor, SizeF thumbnailSize);
    }

}
