// Stand-in for the label engine SDK's LabelFormatThumbnail (Seagull.BarTender.Print). The engine is a host
// program that is not rebuilt here: this draws a blank label page on the background instead of the rendered label.
using System.Drawing;
using System.IO;

namespace Seagull.BarTender.Print
{
    public static class LabelFormatThumbnail
    {
        /// <summary>
        /// Returns a width x height image of the label format: the background colour with a blank white label
        /// centred on it, inset by a tenth of each side. A missing file throws FileNotFoundException.
        /// </summary>
        public static Image Create(string fileName, Color backgroundColor, int width, int height)
        {
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("Label format not found.", fileName);
            }
            var image = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(image))
            {
                graphics.Clear(backgroundColor);
                graphics.FillRectangle(Brushes.White, width / 10, height / 10, width - width / 5, height - height / 5);
            }
            return image;
        }
    }
}
