using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Seagull.Drawing.Imaging.Internal;

namespace Seagull.Drawing.Imaging
{
    /// <summary>
    /// Thumbnail Image Utility
    /// </summary>
    public class Thumbnail
    {
        /// <summary>
        /// Supported file types for thumbnail generation
        /// </summary>
        public enum FileType
        {
            /// <summary>
            /// Label format file
            /// </summary>
            BTW,
            /// <summary>
            /// BarTender XmlScript file
            /// </summary>
            XmlScript,
            /// <summary>
            /// BarTender Batch file
            /// </summary>
            BarTenderBatch,
            /// <summary>
            /// No type given: handled as a label format file
            /// </summary>
            None = BTW,
            /// <summary>
            /// BarTender XML (.btxml) file: handled as an XmlScript
            /// </summary>
            BarTenderDataExport = XmlScript
        }

        /// <summary>
        /// Creates a thumbnail image.
        /// </summary>
        /// <param name="filename">The filename of the Label format, XmlScript or Batch file.</param>
        /// <param name="fileType">The type of file: Label format file, XmlScript, or Batch.</param>
        /// <param name="backgroundColor">Color of thumbnail image background, affects where label boundary is determined.</param>
        /// <param name="size">Size of thumbnail image.</param>
        /// <param name="generator">An interface used to generate images, needed for print from BarTender .NET Print Engine and not used with BarTender itself.</param>
        public static Image Create(string filename, FileType fileType, Color backgroundColor, Size size, IThumbnailGenerator generator)
        {
            Image thumbnailImage = null;

            switch (fileType)
            {
                case FileType.BTW:
                    thumbnailImage = CreateThumbnailImageFromBtw(filename, backgroundColor, size);
                    break;

                case FileType.XmlScript:
                case FileType.BarTenderBatch:
                    thumbnailImage = CreateThumbnailImageFromXmlScript(filename, backgroundColor, size, generator);
                    break;
            }

            return thumbnailImage;
        }

        /// <summary>
        /// Creates a thumbnail image.
        /// </summary>
        /// <param name="labelFormatFileList">A list of BarTender label format files to create a thumbnail image from.</param>
        /// <param name="backgroundColor">Color of thumbnail image background, affects where label boundary is determined.</param>
        /// <param name="size">Size of thumbnail image.</param>
        /// <param name="generator">An interface used to generate images, needed for print from BarTender .NET Print Engine and not used with BarTender itself.</param>
        public static Image Create(StringCollection labelFormatFileList, Color backgroundColor, Size size, IThumbnailGenerator generator)
        {
            // An empty list returns null without creating a canvas.
            if (labelFormatFileList.Count > 0)
            {
                return LabelThumbnailCanvas.Create(labelFormatFileList, backgroundColor, size, generator);
            }
            return null;
        }

        /// <summary>
        /// Creates the XML thumbnail tag.
        /// </summary>
        /// <param name="image">The image.</param>
        public static string CreateXmlThumbnailTag(Image image)
        {
            var thumbnailTag = new StringBuilder();
            if (image != null)
            {
                thumbnailTag.Append(@"<Thumbnail src='data:image/png;base64,");
                using (var memoryStream = new MemoryStream())
                {
                    image.Save(memoryStream, ImageFormat.Png);
                    byte[] imageBytes = memoryStream.ToArray();
                    thumbnailTag.Append(System.Convert.ToBase64String(imageBytes));
                }
                thumbnailTag.Append("' />");
            }
            return thumbnailTag.ToString();
        }
        

        /// <summary>
        /// Creates the thumbnail image from XML script.
        /// </summary>
        /// <param name="xmlScriptFilename">The BarTender XmlScript filename.</param>
        /// <param name="backgroundColor">The background color.</param>
        /// <param name="size">The size.</param>
        /// <param name="generator">The generator.</param>
        private static Image CreateThumbnailImageFromXmlScript(string xmlScriptFilename, Color backgroundColor, Size size, IThumbnailGenerator generator)
        {
            Image thumbnailImage = null;
            var xmlScriptParser = new XmlScriptParser(xmlScriptFilename);
            if (xmlScriptParser.HasThumbnailImageTag)
            {
                try
                {
                    // Only the first embedded thumbnail is used; bad Base64 or image data gives
                    // null, and the label files are not used as a fallback.
                    var imageBytes = System.Convert.FromBase64String(xmlScriptParser.ThumbnailImagesBase64[0]);
                    using (var stream = new MemoryStream(imageBytes))
                    {
                        // GDI+ needs the stream open for as long as an image loaded from it is
                        // used, so a copy that does not depend on the stream is handed back.
                        using (var loadedImage = Image.FromStream(stream))
                        {
                            thumbnailImage = new Bitmap(loadedImage);
                        }
                    }
                }
                catch
                {
                    thumbnailImage = null;
                }
            }
            else
            {
                var labelFormatFileList = xmlScriptParser.LabelFormatFileList;
                if (labelFormatFileList.Count > 0)
                {
                    thumbnailImage = LabelThumbnailCanvas.Create(labelFormatFileList, backgroundColor, size, generator);
                }
            }
            return thumbnailImage;
        }

        /// <summary>
        /// Creates the thumbnail image from BTW.
        /// </summary>
        /// <param name="labelFilename">The label filename.</param>
        /// <param name="backgroundColor">Color of the background.</param>
        /// <param name="size">The size.</param>
        private static Image CreateThumbnailImageFromBtw(string labelFilename, Color backgroundColor, Size size)
        {
            return LabelThumbnailCanvas.Create(labelFilename, backgroundColor, size);
        }

    }
}
