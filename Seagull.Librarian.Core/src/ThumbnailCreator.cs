using System;
using System.Drawing;

namespace Seagull.Librarian.Core
{
    /// <summary>
    /// A thumbnail of an image file at the desired size, the image scaled to fit and centred; null when the file
    /// is not an image.
    /// </summary>
    public class ThumbnailCreator
    {
        public Size DesiredSize { get; set; }

        public Image GetThumbnail(string fileName)
        {
            try
            {
                using (var original = Image.FromFile(fileName))
                {
                    double scale = Math.Min((double)DesiredSize.Width / original.Width, (double)DesiredSize.Height / original.Height);
                    int width = Math.Max(1, (int)(original.Width * scale)), height = Math.Max(1, (int)(original.Height * scale));
                    var thumbnail = new Bitmap(DesiredSize.Width, DesiredSize.Height);
                    using (var g = Graphics.FromImage(thumbnail))
                    {
                        g.DrawImage(original, (DesiredSize.Width - width) / 2, (DesiredSize.Height - height) / 2, width, height);
                    }
                    return thumbnail;
                }
            }
            catch (Exception e) when (e is OutOfMemoryException || e is ArgumentException || e is System.IO.IOException)
            {
                return null;
            }
        }
    }
}
