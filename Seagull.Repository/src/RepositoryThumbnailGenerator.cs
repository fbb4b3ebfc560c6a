/*
 * Makes thumbnails for repository paths by opening the file and asking it for a preview of the
 * requested size and background colour.
 */
using Seagull.Drawing.Imaging;
using System.Drawing;

namespace Seagull.Repository
{
    public class RepositoryThumbnailGenerator : IThumbnailGenerator
    {
        public Bitmap GetThumbnailImage(string filePath, Color backgroundColor, SizeF thumbnailSize)
        {
            try
            {
                RepositoryFile file = RepositoryFile.FromPath(filePath);
                return file.GetPreview(thumbnailSize.ToSize(), backgroundColor) as Bitmap;
            }
            catch
            {
                // Any failure to open the file or build the preview yields null, as does a preview
                // that is not a Bitmap.
                return null;
            }
        }
    }
}
