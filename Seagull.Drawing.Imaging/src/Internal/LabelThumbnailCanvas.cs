using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace Seagull.Drawing.Imaging.Internal
{
    /// <summary>
    /// Creates a thumbnail image based off a BarTender label format file.
    /// </summary>
    internal class LabelThumbnailCanvas
    {
        /// <summary>
        /// Creates an Image from the given label format file.
        /// </summary>
        /// <param name="labelFormatFilename">The label format filename.</param>
        /// <param name="backgroundColor">Color of the background.</param>
        /// <param name="imageCreateSize">Size of the image create.</param>
        public static Image Create(string labelFormatFilename, Color backgroundColor, Size imageCreateSize)
        {
            // Single-label thumbnails skip border detection, since no layout needs the label
            // bounds.
            var calculateLabelBounds = false;
            var thumbnailImage = new LabelThumbnailImage(labelFormatFilename, backgroundColor, imageCreateSize, calculateLabelBounds, null);
            // The wrapper is not disposed, because its bitmap is handed to the caller, who then
            // owns it.
            return thumbnailImage.ThumbnailImage;
        }

        /// <summary>
        /// Creates an Image from the given label format files.
        /// </summary>
        /// <param name="labelFormatList">The label format filename.</param>
        /// <param name="backgroundColor">Color of the background.</param>
        /// <param name="imageCreateSize">Size of the image create.</param>
        /// <param name="generator">The generator.</param>
        public static Image Create(StringCollection labelFormatList, Color backgroundColor, Size imageCreateSize, IThumbnailGenerator generator)
        {
            Image thumbnailImage = null;

            try
            {
                // The caller owns the returned bitmap; it is null when none of the formats gave an
                // image, and on failure it is disposed and the exception rethrown.
                thumbnailImage = new Bitmap(imageCreateSize.Width, imageCreateSize.Height);

                using (Graphics graphics = Graphics.FromImage(thumbnailImage))
                {
                    graphics.Clear(backgroundColor);

                    //Create the finished thumbnail image
                    var marginScale = 0.95f; //make a small 5% margin on the thumbnail
                    var canvasSize = new SizeF(imageCreateSize.Width * marginScale, imageCreateSize.Height * marginScale);
                    var canvasMargin = new SizeF(imageCreateSize) - canvasSize;
                    var canvasOffset = new PointF(canvasMargin.Width/2, canvasMargin.Height/2);
                    // Near-white that is one step off pure white, so white areas inside a label
                    // are not made transparent and are not taken as background.
                    var imageCreateBackgroundColor = Color.FromArgb(255, 255, 255, 254);
                    // At most three labels are composed; the extra ones are only counted by the
                    // badge.
                    using (LabelThumbnailImageList labelsToThumbnailList = new LabelThumbnailImageList(labelFormatList, 3, canvasSize, true, imageCreateBackgroundColor, generator))
                    {
                        if (labelsToThumbnailList.Count > 0)
                        {
                            LabelThumbnailCanvasSectionList sectionList = LayoutCanvasSections(labelsToThumbnailList, canvasSize);
                            //Reverse the list so the labels will be stacked with Label[0] on top of Label[1] and so forth
                            sectionList.Reverse();
                            foreach (var section in sectionList)
                            {
                                var bitmap = section.LabelThumbnailImage;
                                if (bitmap != null)
                                {
                                    var sectionBounds = section.SectionBounds;
                                    sectionBounds.Offset(canvasOffset);
                                    var thumbnailImageSourceBounds = new RectangleF(0, 0, bitmap.Width, bitmap.Height);
                                    graphics.DrawImage(bitmap, sectionBounds, thumbnailImageSourceBounds, GraphicsUnit.Pixel);
                                }
                            }
                            // Disposed before the using block ends; the guarded Dispose makes the
                            // second call do nothing.
                            labelsToThumbnailList.Dispose();
                            //Draw the extra labels indicator icon
                            if (labelFormatList.Count > 3)
                            {
                                DrawExtraLabelFormatsDocumentIcon(graphics, thumbnailImage.Size, canvasOffset, labelFormatList.Count - 3);
                            }
                        }
                        else
                        {
                            // Returns null instead of an empty background when no label could be
                            // rendered.
                            thumbnailImage.Dispose();
                            thumbnailImage = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (thumbnailImage != null)
                {
                    thumbnailImage.Dispose();
                }
                Trace.WriteLine("Thumbnail creation failed. Exception message: " + ex.Message);
                throw;
            }

            return thumbnailImage;
        }

        /// <summary>
        /// Lays out the canvas sections.
        /// </summary>
        /// <param name="labelThumbnailImageList">The label thumbnail image list.</param>
        /// <param name="canvasSize">Size of the canvas.</param>
        private static LabelThumbnailCanvasSectionList LayoutCanvasSections(LabelThumbnailImageList labelThumbnailImageList, SizeF canvasSize)
        {
            LabelThumbnailCanvasSectionList sectionList = null;

            //Determine the layout based on number of labels
            switch (labelThumbnailImageList.Count)
            {
                case 1:
                    sectionList = CreateLayoutFor1Label(labelThumbnailImageList, canvasSize);
                    break;
                case 2:
                    sectionList = CreateLayoutFor2Labels(labelThumbnailImageList, canvasSize);
                    break;
                // Counts above three fall into the three-label layout, which only reads the first
                // three images.
                case 3:
                default:
                    sectionList = CreateLayoutFor3Labels(labelThumbnailImageList, canvasSize);
                    break;
            }
            // Centres using label bounds, not image bounds, so transparent margins do not shift
            // the group.
            sectionList.CenterOnCanvas(canvasSize);
            return sectionList;
        }

        /// <summary>
        /// Creates the layout for 1 label.
        /// </summary>
        /// <param name="labelThumbnailImageList">The label thumbnail image list.</param>
        /// <param name="canvasSize">Size of the canvas.</param>
        private static LabelThumbnailCanvasSectionList CreateLayoutFor1Label(LabelThumbnailImageList labelThumbnailImageList, SizeF canvasSize)
        {
            var list = new LabelThumbnailCanvasSectionList();

            var canvasSection = CreateCanvasSection(labelThumbnailImageList[0]);
            list.Add(canvasSection);

            return list;
        }

        /// <summary>
        /// Creates the layout for 2 labels.
        /// </summary>
        /// <param name="labelThumbnailImageList">The label thumbnail image list.</param>
        /// <param name="canvasSize">Size of the canvas.</param>
        private static LabelThumbnailCanvasSectionList CreateLayoutFor2Labels(LabelThumbnailImageList labelThumbnailImageList, SizeF canvasSize)
        {
            var list = new LabelThumbnailCanvasSectionList();
            LabelThumbnailCanvasSection canvasSection;

            //Calculations for determining overlap and proper layout
            var smallerLabelScale = 0.5f;
            // The first label sets the layout; its aspect ratio decides between overlapping and
            // side-by-side placement.
            var bigLabelBounds = labelThumbnailImageList[0].LabelBounds;
            var smallLabelBounds = labelThumbnailImageList[1].LabelBounds;
            var recordSetLabelAspectRatio = bigLabelBounds.Width/bigLabelBounds.Height;
            // Overlap is used when neither side is more than twice the other, e.g. 300x200 (1.5)
            // overlaps while 400x100 (4) sits side by side.
            var overlayLabelLayout = (recordSetLabelAspectRatio >= 0.5 && recordSetLabelAspectRatio <= 2.0);
            var canvasIsPortraitOrientation = (recordSetLabelAspectRatio < 1);
            if (overlayLabelLayout)
            {
                var labelOffset = new PointF();
                //Use the label offset to correct for offset in relation to to record set label
                var smallLabelOffset = labelThumbnailImageList[1].LabelOffset;
                canvasSection = CreateCanvasSection(labelThumbnailImageList[0]);
                list.Add(canvasSection);
                canvasSection = CreateCanvasSection(labelThumbnailImageList[1]);
                //Align the second label overlapping the bottom right corner of the first
                labelOffset.X = bigLabelBounds.Right - smallLabelBounds.Width*smallerLabelScale - smallLabelOffset.X;
                labelOffset.Y = bigLabelBounds.Bottom - smallLabelBounds.Height*smallerLabelScale - smallLabelOffset.Y;
                canvasSection.Offset(labelOffset);
                list.Add(canvasSection);
            }
            else
            {
                float labelScale = 1.0f;
                if (canvasIsPortraitOrientation)
                {
                    //Center the first label in the left half
                    canvasSection = CreateCanvasSection(labelThumbnailImageList[0]);
                    canvasSection.Scale(labelScale, labelScale);
                    // With both labels the same width w, this puts the first label's left edge at
                    // (canvas - 2w)/4, centring it in the left half.
                    canvasSection.Offset((canvasSize.Width - canvasSection.LabelBounds.Width*2)/4 - canvasSection.LabelBounds.Left, (canvasSize.Height - canvasSection.SectionBounds.Height)/2);
                    list.Add(canvasSection);
                    //Try to determine an appropriate scale for the second label
                    if (smallLabelBounds.Width > smallLabelBounds.Height || smallLabelBounds.Width > canvasSize.Width/2)
                    {
                        labelScale = 0.5f;
                    }
                    else
                    {
                        labelScale = 1.0f;
                    }
                    canvasSection = CreateCanvasSection(labelThumbnailImageList[1]);
                    canvasSection.Scale(labelScale, labelScale);
                    if (canvasSection.LabelOrientation == LabelThumbnailCanvasSection.Orientation.Horizontal)
                    {
                        canvasSection.Offset(canvasSize.Width/2, canvasSize.Height/4);
                    }
                    else
                    {
                        // Centres the second label horizontally at three quarters of the canvas
                        // width.
                        canvasSection.Offset(0.75f*canvasSize.Width - canvasSection.LabelBounds.Width/2 - canvasSection.LabelBounds.Left, (canvasSize.Height - canvasSection.SectionBounds.Height)/2);
                    }
                    list.Add(canvasSection);
                }
                else
                {
                    //Center the first label in the top half
                    canvasSection = CreateCanvasSection(labelThumbnailImageList[0]);
                    canvasSection.Scale(labelScale, labelScale);
                    canvasSection.Offset((canvasSize.Width - canvasSection.SectionBounds.Width)/2, (canvasSize.Height - canvasSection.LabelBounds.Height*2)/4 - canvasSection.LabelBounds.Top);
                    list.Add(canvasSection);
                    //Try to determine an appropriate scale for the second label
                    if (smallLabelBounds.Width > smallLabelBounds.Height || smallLabelBounds.Height < canvasSize.Height/2)
                    {
                        labelScale = 1f;
                    }
                    else
                    {
                        labelScale = 0.5f;
                    }
                    canvasSection = CreateCanvasSection(labelThumbnailImageList[1]);
                    canvasSection.Scale(labelScale, labelScale);
                    if (canvasSection.LabelOrientation == LabelThumbnailCanvasSection.Orientation.Vertical)
                    {
                        canvasSection.Offset(canvasSize.Width/4, canvasSize.Height/2);
                    }
                    else
                    {
                        // Centres the second label vertically at three quarters of the canvas
                        // height.
                        canvasSection.Offset((canvasSize.Width - canvasSection.SectionBounds.Width)/2, 0.75f*canvasSize.Height - canvasSection.LabelBounds.Height/2 - canvasSection.LabelBounds.Top);
                    }
                    list.Add(canvasSection);
                }
            }

            // Scales the combined label bounds to fit the canvas, using the smaller ratio so the
            // aspect ratio is kept.
            list.ScaleToCanvas(canvasSize, true);
            return list;
        }

        /// <summary>
        /// Creates the layout for 3 labels.
        /// </summary>
        /// <param name="labelThumbnailImageList">The label thumbnail image list.</param>
        /// <param name="canvasSize">Size of the canvas.</param>
        private static LabelThumbnailCanvasSectionList CreateLayoutFor3Labels(LabelThumbnailImageList labelThumbnailImageList, SizeF canvasSize)
        {
            var list = new LabelThumbnailCanvasSectionList();
            LabelThumbnailCanvasSection canvasSection;
            var canvasOffset = new PointF();
            var canvasScale = new SizeF();

            var firstLabelBounds = labelThumbnailImageList[0].LabelBounds;
            var secondLabelBounds = labelThumbnailImageList[1].LabelBounds;
            var thirdLabelBounds = labelThumbnailImageList[2].LabelBounds;
            var labelOffsetRight = labelThumbnailImageList[1].LabelOffset;
            var labelOffsetLeft = labelThumbnailImageList[2].LabelOffset;

            //Align the first label: Center
            canvasSection = CreateCanvasSection(labelThumbnailImageList[0]);
            list.Add(canvasSection);
            
            //Align second label: Bottom left
            canvasSection = CreateCanvasSection(labelThumbnailImageList[1]);
            // The overlap is 45% of the smaller dimension of the two labels.
            canvasScale = GetLabelOverlap(firstLabelBounds.Size, secondLabelBounds.Size, 0.45f);
            // Leaves 45% of the width overlapping, so the second label reaches past the first
            // label's left edge by the rest.
            canvasScale.Width = secondLabelBounds.Width - canvasScale.Width;
            canvasOffset.X = firstLabelBounds.Left - canvasScale.Width - labelOffsetRight.X;
            canvasOffset.Y = firstLabelBounds.Bottom - canvasScale.Height - labelOffsetRight.Y;
            canvasSection.Offset(canvasOffset);
            list.Add(canvasSection);

            //Align third label: Bottom right
            canvasSection = CreateCanvasSection(labelThumbnailImageList[2]);
            canvasScale = GetLabelOverlap(firstLabelBounds.Size, thirdLabelBounds.Size, 0.45f);
            canvasOffset.X = firstLabelBounds.Right - canvasScale.Width - labelOffsetLeft.X;
            canvasOffset.Y = firstLabelBounds.Bottom - canvasScale.Height - labelOffsetLeft.Y;
            canvasSection.Offset(canvasOffset);
            list.Add(canvasSection);
            
            list.ScaleToCanvas(canvasSize, true);
            return list;
        }

        /// <summary>
        /// Gets the label overlap.
        /// </summary>
        /// <param name="label1Size">The label1 size.</param>
        /// <param name="label2Size">The label2 size.</param>
        /// <param name="overlapPercentage">The overlap percentage.</param>
        private static SizeF GetLabelOverlap(SizeF label1Size, SizeF label2Size, float overlapPercentage)
        {
            return new SizeF
                       {
                           Width = Math.Min(label1Size.Width, label2Size.Width)*overlapPercentage,
                           Height = Math.Min(label1Size.Height, label2Size.Height)*overlapPercentage
                       };
        }

        /// <summary>
        /// Creates the canvas section.
        /// </summary>
        /// <param name="image">The image.</param>
        public static LabelThumbnailCanvasSection CreateCanvasSection(LabelThumbnailImage image)
        {
            // The section shares the wrapper's bitmap, so the wrapper must stay alive until
            // drawing is done.
            return new LabelThumbnailCanvasSection(image.Bounds, image.LabelBounds, image.ThumbnailImage);
        }

        /// <summary>
        /// Draws the extra label formats document icon.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        /// <param name="canvasSize">Size of the canvas.</param>
        /// <param name="canvasMargin">The canvas margin.</param>
        /// <param name="numberOfExtraLabelFormats">The number of extra label formats.</param>
        public static void DrawExtraLabelFormatsDocumentIcon(Graphics graphics, SizeF canvasSize, PointF canvasMargin, int numberOfExtraLabelFormats)
        {
            using (Image documentIconImage = CreateImage("Seagull.Library.LabelThumbnail.Images.Document.png"))
            {
                if (documentIconImage != null)
                {
                    // Top-right corner, inset by the same margin as the canvas.
                    var documentIconBounds = new RectangleF(canvasSize.Width - documentIconImage.Width - canvasMargin.X, canvasMargin.Y, documentIconImage.Width, documentIconImage.Height);
                    var sourceBounds = new RectangleF(0, 0, documentIconImage.Width, documentIconImage.Height);
                    graphics.DrawImage(documentIconImage, documentIconBounds, sourceBounds, GraphicsUnit.Pixel);
                    using (var brush = new SolidBrush(Color.DarkBlue))
                    {
                        using (var font = new Font("Microsoft Sans Serif", 24, FontStyle.Regular))
                        {
                            // Counts of 10 or more show only "+", which keeps the text inside the
                            // fixed-size icon.
                            if (numberOfExtraLabelFormats < 10)
                            {
                                graphics.DrawString("+" + numberOfExtraLabelFormats.ToString(), font, brush, documentIconBounds.X + 22, documentIconBounds.Y + 4);
                            }
                            else
                            {
                                graphics.DrawString("+", font, brush, documentIconBounds.X + 30, documentIconBounds.Y + 4);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the image.
        /// </summary>
        /// <param name="imageResourceReference">The image resource reference.</param>
        public static Image CreateImage(String imageResourceReference)
        {
            Assembly assem = typeof(LabelThumbnailCanvas).Assembly;
            using (Stream documentImageStream = assem.GetManifestResourceStream(imageResourceReference))
            {
                if (documentImageStream != null)
                {
                    using (Image streamImage = new Bitmap(documentImageStream))
                    {
                        return new Bitmap(streamImage);
                    }
                }
            }
            return null;
        }
    }
}
