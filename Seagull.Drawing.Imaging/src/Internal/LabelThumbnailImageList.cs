using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;

namespace Seagull.Drawing.Imaging.Internal
{
    /// <summary>
    /// Collection of LabelThumbnailImage objects.
    /// </summary>
    internal class LabelThumbnailImageList : List<LabelThumbnailImage>, IDisposable
    {
        private bool _disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelThumbnailImageList"/> class.
        /// </summary>
        /// <param name="labelFormatFilenameList">The label format filename list.</param>
        /// <param name="maxImages">The max images.</param>
        /// <param name="imageCreateSize">Size of the image create.</param>
        /// <param name="makeTransparent">if set to <c>true</c> [make transparent].</param>
        /// <param name="transparentColor">Color of the transparent.</param>
        /// <param name="generator">The generator.</param>
        public LabelThumbnailImageList(StringCollection labelFormatFilenameList, int maxImages, SizeF imageCreateSize, bool makeTransparent, Color transparentColor, IThumbnailGenerator generator)
        {
            try
            {
                int numberOfImagesCreated = 0;
                foreach (string labelFormatFilename in labelFormatFilenameList)
                {
                    if (numberOfImagesCreated >= maxImages)
                    {
                        break;
                    }
                    // The transparent colour is also the render background, so the background
                    // pixels are the ones made transparent and used for bounds detection.
                    var thumbnailImage = new LabelThumbnailImage(labelFormatFilename, transparentColor, imageCreateSize, generator);
                    if (thumbnailImage.ThumbnailImage != null)
                    {
                        if (makeTransparent)
                        {
                            try
                            {
                                thumbnailImage.MakeTransparent(transparentColor);
                            }
                            catch
                            {
                                thumbnailImage.Dispose();
                                thumbnailImage = null;
                            }
                        }

                        if (thumbnailImage != null)
                        {
                            Add(thumbnailImage);
                            numberOfImagesCreated++;
                        }
                    }
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Disposes all the image objects in the collection.
        /// </summary>
        private void DisposeImageList()
        {
            foreach (var imageList in this)
            {
                imageList.Dispose();
            }
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    DisposeImageList();
                }
                // Note disposing has been done.
                _disposed = true;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
