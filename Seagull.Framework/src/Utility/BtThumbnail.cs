/*
 * Reads a document file's embedded preview picture and comment, and turns the picture into
 * fixed-size thumbnails. Setting FilePath only records the file; parsing happens on the first read
 * of DocumentImage, Comment or a thumbnail. A successful parse is reused until FilePath changes.
 * Parsing checks a signature, reads a version number and the comment, then reads either an encoded
 * image or a raw bitmap info block, which it rebuilds into a BMP file in memory. Thumbnails scale
 * the picture to fit, keep its aspect ratio and centre it on a filled background.
 */
using System;
using System.IO;
using System.Drawing;

namespace Seagull.Framework.Utility
{
    public class BtThumbnailException : Exception
    {
        public BtThumbnailException() { }
        public BtThumbnailException(String message) : base(message) { }
    }

    public class BtThumbnail
    {
        private Bitmap _documentImage = null;
        /// <summary>
        /// True when the picture was rebuilt from a raw bitmap block. Thumbnails then fill an Empty
        /// background with the default colour and skip the transparency conversion.
        /// </summary>
        private bool _imageIsDIB = false;
        /// <summary>
        /// True for files with the .btc extension; it selects a white default background instead of
        /// gray.
        /// </summary>
        private bool _isComponent = false;
        private bool _fileProcessed = false;
        private string _comment = string.Empty;
        private string _filePath = string.Empty;

        public BtThumbnail() { }
        public BtThumbnail(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary>
        /// Reads a length-prefixed string. The length is one byte; if that byte is 0xFF, a UInt16
        /// follows; if that is 0xFFFF, an Int32 follows. For example, bytes FF 2C 01 give 300. The
        /// length counts characters, so two-byte text reads twice as many bytes. Four bytes after
        /// the text are skipped.
        /// </summary>
        private void DeserializeComment(System.IO.BinaryReader reader)
        {
            int charLenth = 1;
            byte[] encodeType = new byte[4];
            // The three bytes FF FE FF mark two-byte (UTF-16) text. Otherwise the stream moves
            // back three bytes, so the first of them is read as the length byte.
            reader.Read(encodeType, 0, 3);

            if (encodeType[0] == 0xFF && encodeType[1] == 0xFE && encodeType[2] == 0xFF)
            {
                charLenth = 2;
            }
            else
            {
                reader.BaseStream.Seek(-3, SeekOrigin.Current);
            }

            byte info = reader.ReadByte();
            int size = 0;

            if (info == 0xFF)
            {
                ushort sSize = reader.ReadUInt16();
                if (sSize == Convert.ToUInt16(0xFFFF))
                {
                    int iSize = reader.ReadInt32();
                    size = iSize;
                }
                else
                {
                    size = sSize;
                }
            }
            else
            {
                size = info;
            }

            // Multiplying as long keeps the check itself from overflowing. A negative or oversized
            // length throws EndOfStreamException before the buffer is allocated.
            EnsureAvailable(reader.BaseStream, (long)size * charLenth);
            byte[] sArray = new byte[size * charLenth];
            reader.Read(sArray, 0, sArray.Length);

            if (charLenth == 2)
            {
                _comment = System.Text.Encoding.Unicode.GetString(sArray, 0, sArray.Length);
            }
            else
            {
                _comment = System.Text.Encoding.ASCII.GetString(sArray, 0, sArray.Length);
            }

            reader.BaseStream.Seek(4, SeekOrigin.Current);
        }

        /// <summary>
        /// Throws EndOfStreamException when count is negative or larger than the bytes left;
        /// ParseBarTenderFile turns that exception into BtThumbnailException.
        /// </summary>
        private static void EnsureAvailable(Stream stream, long count)
        {
            if (count < 0 || count > stream.Length - stream.Position)
            {
                throw new EndOfStreamException();
            }
        }

        /// <summary>
        /// Does nothing when no path is set. _fileProcessed is set only after a full parse, so a
        /// failed parse is tried again on the next access.
        /// </summary>
        private void ParseBarTenderFile()
        {
            if (!string.IsNullOrEmpty(_filePath))
            {
                try
                {
                    using (System.IO.FileStream fs = System.IO.File.OpenRead(_filePath))
                    {
                        using (System.IO.BinaryReader reader = new System.IO.BinaryReader(fs))
                        {
                            // After two skipped bytes, the next three characters must read Bar.
                            fs.Seek(2, SeekOrigin.Current);
                            char[] branderMagig = reader.ReadChars(3);
                            string s = new String(branderMagig);
                            if (s != "Bar")
                            {
                                throw new BtThumbnailException("This is not a BarTender format file");
                            }
                            // Skips forward past the first byte whose value is 26. If the file has
                            // none, ReadByte reaches the end and throws EndOfStreamException.
                            do
                            {
                            }
                            while (reader.ReadByte() != 26);
                            uint version = reader.ReadUInt32();

                            int nParagraphs = 0;
                            // From version 75003 on, a count of 8-byte entries sits here, and
                            // those entries are skipped unread.
                            if (version >= 75003)
                            {
                                nParagraphs = reader.ReadInt32();
                                int size = nParagraphs * 8;
                                fs.Seek(size, SeekOrigin.Current);
                            }
                            DeserializeComment(reader);
                            // From version 72006 on, the file holds a length-prefixed image that
                            // Bitmap decodes directly; older versions hold a raw bitmap info
                            // block.
                            if (version >= 72006)
                            {
                                int numImageBytes = reader.ReadInt32();
                                EnsureAvailable(fs, numImageBytes);
                                byte[] imageBytes = new byte[numImageBytes];
                                fs.Read(imageBytes, 0, numImageBytes);
                                using (System.IO.MemoryStream ms = new System.IO.MemoryStream(imageBytes))
                                {
                                    using (Bitmap streamImage = new Bitmap(ms))
                                    {
                                        // Copying into a new Bitmap separates the picture from the
                                        // memory stream, which is disposed right after.
                                        _documentImage = new Bitmap(streamImage);
                                    }
                                }
                            }
                            else
                            {
                                _imageIsDIB = true;
                                fs.Seek(11L, SeekOrigin.Current);
                                int infoSize = reader.ReadInt32();

                                long tmpPos = fs.Position;
                                EnsureAvailable(fs, infoSize);
                                // The first field of the info header is the header's own size.
                                // Header, colour table and pixels together fill infoSize, so
                                // bitmapFileSize works out to 14 + infoSize.
                                int biHeaderSize = reader.ReadInt32();
                                int biInfoSize = infoSize - biHeaderSize;
                                int bitmapFileSize = 14 + biHeaderSize + biInfoSize;

                                // In a bitmap info header, offset 32 holds the palette colour
                                // count and offset 14 the bits per pixel. Each palette entry is 4
                                // bytes.
                                fs.Position = tmpPos + 32L;
                                int biClrUsed = 4 * reader.ReadInt32();
                                if (biClrUsed == 0)
                                {
                                    fs.Position = tmpPos + 14L;
                                    short biBitCount = reader.ReadInt16();
                                    if (biBitCount < 16)
                                    {
                                        // When no colour count is given, images under 16 bits per
                                        // pixel have a full palette of 2^bitCount entries. For
                                        // example, 8 bits gives 2 << 7 = 256 entries, or 1024
                                        // bytes.
                                        biClrUsed = 4 * (2 << (biBitCount - 1));
                                    }
                                }

                                using (System.IO.MemoryStream memStream = new System.IO.MemoryStream(bitmapFileSize))
                                {
                                    using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(memStream))
                                    {
                                        // Writes the 14-byte BMP file header: the signature BM,
                                        // the total size, a zero reserved field, and the pixel
                                        // offset past header and palette. The info block is then
                                        // appended so Bitmap can read the stream as a complete BMP
                                        // file.
                                        writer.Write((byte)((int)'B'));
                                        writer.Write((byte)((int)'M'));
                                        writer.Write(bitmapFileSize);
                                        writer.Write(0);
                                        writer.Write(14 + biHeaderSize + biClrUsed);

                                        byte[] headerInfo = new byte[infoSize];
                                        fs.Position = tmpPos;
                                        fs.Read(headerInfo, 0, infoSize);
                                        writer.Write(headerInfo, 0, infoSize);
                                        memStream.Position = 0;

                                        using (Bitmap streamImage = new Bitmap(memStream))
                                        {
                                            _documentImage = new Bitmap(streamImage);
                                        }
                                    }
                                }
                            }
                            _fileProcessed = true;
                        }
                    }
                }
                catch (System.IO.EndOfStreamException)
                {
                    throw new BtThumbnailException("The end of the file was reached before a valid image was found. This is possibly due to the file not being a correctly formated BarTender format file.");
                }
            }
        }

        /// <summary>
        /// With an empty path, nothing is parsed, so this returns null and Comment returns an empty
        /// string.
        /// </summary>
        public Bitmap DocumentImage
        {
            get
            {
                if (!_fileProcessed)
                {
                    ParseBarTenderFile();
                }
                return _documentImage;
            }
        }

        public string Comment
        {
            get
            {
                if (!_fileProcessed)
                {
                    ParseBarTenderFile();
                }
                return _comment;
            }
        }

        public string FilePath
        {
            get { return _filePath; }
            set
            {
                // The file must exist when assigned. Assigning resets the parse flag so that the
                // next access reads the new file. The extension check ignores case.
                if (!System.IO.File.Exists(value))
                {
                    throw new System.IO.FileNotFoundException();
                }
                _filePath = value;
                _fileProcessed = false;
                _isComponent = System.IO.Path.GetExtension(_filePath).ToLower() == ".btc";
            }
        }

        public Color DefaultBackgroundColor
        {
            get
            {
                if (!_isComponent)
                {
                    return Color.FromArgb(112, 112, 112);
                }
                else
                {
                    return Color.White;
                }
            }
        }

        public Bitmap GetThumbnailImage(Size desiredSize)
        {
            return GetThumbnailImage(desiredSize.Width, desiredSize.Height);
        }

        /// <summary>
        /// Passed as the abort callback that Image.GetThumbnailImage requires; it never asks to
        /// abort.
        /// </summary>
        private bool ThumbnailCallback()
        {
            return false;
        }

        public Bitmap GetThumbnailImage(int width, int height)
        {
            return GetThumbnailImage(width, height, DefaultBackgroundColor);
        }

        /// <summary>
        /// Gets Thumbnail using a custom background color.
        /// </summary>
        /// <param name="backgroundColor">If Color.Empty then relies on PNGs alpha Transparency.</param>
        public Bitmap GetThumbnailImage(int width, int height, Color backgroundColor)
        {
            // Zero passes this check; only negative sizes are rejected.
            if (width < 0 || height < 0)
            {
                throw new BtThumbnailException("Bad thumbnail size was requested.");
            }

            if (!_fileProcessed)
            {
                ParseBarTenderFile();
            }

            // With a real colour, pixels matching the default background are made transparent and
            // the colour shows through them. Color.Empty keeps the picture's own transparency,
            // except for rebuilt bitmaps, which get the default background.
            bool convertGIFTransparent = !(backgroundColor == Color.Empty);

            if (backgroundColor == Color.Empty && _imageIsDIB)
            {
                backgroundColor = DefaultBackgroundColor;
            }
            Bitmap returnValue = null;
            // Fits the picture inside width by height, keeping its aspect ratio, with integer
            // division. A 400x200 picture in 100x100 becomes 100x50. A 200x400 picture gives
            // height 200 > 100, so it becomes 50x100.
            int fittedWidth = width;
            int fittedHeight = (DocumentImage.Height * width) / DocumentImage.Width;
            if (fittedHeight > height)
            {
                fittedWidth = (DocumentImage.Width * height) / DocumentImage.Height;
                fittedHeight = height;
            }

            try
            {
                Image shrunkImage = DocumentImage.GetThumbnailImage(fittedWidth, fittedHeight, ThumbnailCallback, IntPtr.Zero);
                using (Bitmap resizedImage = new Bitmap(shrunkImage))
                {
                    if (convertGIFTransparent && !_imageIsDIB)
                    {
                        resizedImage.MakeTransparent(DefaultBackgroundColor);
                    }
                    returnValue = new Bitmap(width, height);
                    using (Graphics graph = Graphics.FromImage(returnValue))
                    {
                        graph.FillRectangle(new SolidBrush(backgroundColor), new Rectangle(0, 0, width, height));
                        // Centres the scaled picture; for example, 100x50 in 100x100 is drawn at
                        // (0, 25).
                        int centerX = (width - resizedImage.Width) / 2;
                        int centerY = (height - resizedImage.Height) / 2;
                        graph.DrawImage(resizedImage, new Point(centerX, centerY));
                    }
                }
            }
            catch
            {
                // If anything fails while composing, only the scaled picture is returned, at its
                // fitted size, with no padding or background.
                Image shrunkImage = DocumentImage.GetThumbnailImage(fittedWidth, fittedHeight, ThumbnailCallback, IntPtr.Zero);
                returnValue = new Bitmap(shrunkImage);
            }
            return returnValue;
        }

    }
}
