// Stand-in for LEADTOOLS imaging (Leadtools, Leadtools.Drawing, Leadtools.ImageProcessing): a raster image
// held as a System.Drawing bitmap, its conversion from and to System.Drawing images, and the crop command.
using System.Drawing;

namespace Leadtools
{
    public struct LeadRect
    {
        public LeadRect(int x, int y, int width, int height)
        {
            X = x; Y = y; Width = width; Height = height;
        }

        public int X, Y, Width, Height;
    }

    public class RasterImage
    {
        internal Bitmap Bitmap;

        internal RasterImage(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public RasterImage(RasterImage image)
        {
            Bitmap = new Bitmap(image.Bitmap);
        }
    }
}

namespace Leadtools.Drawing
{
    public enum ConvertFromImageOptions { None }

    public enum ConvertToImageOptions { None }

    public static class RasterImageConverter
    {
        public static RasterImage ConvertFromImage(Image image, ConvertFromImageOptions options)
        {
            return new RasterImage(new Bitmap(image));
        }

        public static Image ConvertToImage(RasterImage image, ConvertToImageOptions options)
        {
            return new Bitmap(image.Bitmap);
        }
    }
}

namespace Leadtools.ImageProcessing
{
    /// <summary>Crops the image to the rectangle, clipped to the image bounds.</summary>
    public class CropCommand
    {
        private readonly LeadRect _rect;

        public CropCommand(LeadRect rect)
        {
            _rect = rect;
        }

        public void Run(RasterImage image)
        {
            Rectangle area = Rectangle.Intersect(new Rectangle(_rect.X, _rect.Y, _rect.Width, _rect.Height),
                new Rectangle(Point.Empty, image.Bitmap.Size));
            Bitmap cropped = image.Bitmap.Clone(area, image.Bitmap.PixelFormat);
            image.Bitmap.Dispose();
            image.Bitmap = cropped;
        }
    }
}
