namespace Seagull.Framework.Utility
{
	using System;
	using System.Runtime.InteropServices;
	using System.Drawing;
	using System.Security.Permissions;
	using System.Drawing.Imaging;
	using System.Security;

	public static class ImageUtility
	{
		public static bool ConvertImageFileToPNG(string sourceName, string destName)
		{
			return ImageUtility.UnmanagedMethods.ConvertImageFileToPNG(sourceName, destName, 0, 0);
		}

		public static bool ConvertImageFileToPNG(string sourceName, string destName, int maxWidth, int maxHeight)
		{
			return ImageUtility.UnmanagedMethods.ConvertImageFileToPNG(sourceName, destName, maxWidth, maxHeight);
		}

		public static string OpenImageFileFilter
		{
			get
			{
				return ImageUtility.UnmanagedMethods.GetOpenImageFileFilter();
			}
		}

		public static Icon GetSpecialFolderLargeIcon(Environment.SpecialFolder specialFolder)
		{
			var handle = UnmanagedMethods.GetSpecialFolderLargeIcon((int)specialFolder);

			// A zero handle from the native call becomes a null Icon.
			if (handle != IntPtr.Zero)
			{
				return System.Drawing.Icon.FromHandle(handle);
			}

			return null;
		}

		public static Icon CreateDimmedIcon(Icon original)
		{
			// Dimming only halves alpha; see DimBitmap.
			using (var sourceImage = original.ToBitmap())
			using (var dimmedImage = ImageUtility.DimBitmap(sourceImage))
			{
				var iconHandle = dimmedImage.GetHicon();
				return ImageUtility.CloneAndDestroyIcon(iconHandle);
			}
		}

		public static Icon OverlayIcons(Icon bottomIcon, Icon topIcon)
		{
			var bottomBitmap = bottomIcon.ToBitmap();
			var topBitmap = topIcon.ToBitmap();
			// With no argument, MakeTransparent treats the colour of the lower-left pixel as
			// transparent.
			topBitmap.MakeTransparent();

			using (var target = new System.Drawing.Bitmap(bottomBitmap.Width, bottomBitmap.Height))
			using (var graphics = Graphics.FromImage(target))
			{
				// The bottom icon is drawn first so the top one paints over it.
				graphics.DrawImage(bottomBitmap, new Point(0, 0));
				graphics.DrawImage(topBitmap, new Point(0, 0));
				bottomBitmap.Dispose();
				topBitmap.Dispose();

				return ImageUtility.CloneAndDestroyIcon(target.GetHicon());
			}
		}

		public static Icon CombineIcons(Icon leftIcon, Icon rightIcon)
		{
			// The canvas is as wide as both icons together but only as tall as the left one, so a
			// taller right icon is cut off at the bottom.
			using (var target = new System.Drawing.Bitmap(leftIcon.Width
					+ rightIcon.Width,
						leftIcon.Height))
			using (var graphics = Graphics.FromImage(target))
			{
				using (var leftBitmap = leftIcon.ToBitmap())
					graphics.DrawImage(leftBitmap, new Point(0, 0));
				using (var rightBitmap = rightIcon.ToBitmap())
					graphics.DrawImage(rightBitmap, new Point(leftIcon.Width, 0));

				return ImageUtility.CloneAndDestroyIcon(target.GetHicon());
			}
		}

		private static Icon CloneAndDestroyIcon(IntPtr iconHandle)
		{
			try
			{
				using (var tempIcon = System.Drawing.Icon.FromHandle(iconHandle))
				{
					return (Icon)tempIcon.Clone();
				}
			}
			finally
			{
				ImageUtility.ReleaseHandle(() => UnmanagedMethods.DestroyIcon(iconHandle));
			}
		}

		/// <summary>
		/// Where user32 or gdi32 is absent (Mono off Windows), GDI+ holds no Windows handle to
		/// release, so the call is skipped.
		/// </summary>
		private static void ReleaseHandle(Func<bool> release)
		{
			try
			{
				release();
			}
			catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
			{
			}
		}

		public static Bitmap DimBitmap(Bitmap original)
		{
			var dimmedBitmap = new Bitmap(original.Width, original.Height);

			var graphics = Graphics.FromImage(dimmedBitmap);
			// A white background makes half-transparent pixels blend towards white, so the result
			// is a lighter, opaque image.
			graphics.Clear(Color.White);

			// This matrix keeps RGB and scales alpha by 0.5. For example, an opaque pixel's alpha
			// goes from 255 to about 127.
			ColorMatrix cm = new ColorMatrix(new float[][] 
			{ 
				new float[] {1, 0, 0, 0, 0}, 
				new float[] {0, 1, 0, 0, 0}, 
				new float[] {0, 0, 1, 0, 0}, 
				new float[] {0, 0, 0, 0.5f, 0}, 
				new float[] {0, 0, 0, 0, 1} 
			});

			ImageAttributes imageAttributes = new ImageAttributes();
			imageAttributes.SetColorMatrix(cm);

			//draw dimmed icon
			graphics.DrawImage(original, 
					new Rectangle(0, 0, original.Width, original.Height), 
					0, 
					0, 
					original.Width, 
					original.Height, 
					GraphicsUnit.Pixel, 
					imageAttributes);

			graphics.Dispose();

			return dimmedBitmap;
		}

		public static Image CreateThumbnailIconFromIcon(Image original)
		{
			var thumbnail = new Bitmap(96, 96);

			// These offsets centre the original. For example, a 32x32 icon is drawn at (32, 32).
			int offsetX = (96 - original.Width) / 2;
			int offsetY = (96 - original.Height) / 2;

			// An original larger than 96 in either dimension is not drawn, leaving an empty 96x96
			// bitmap.
			if (original.Height <= 96 && original.Width <= 96)
			{
				using (Graphics graphics = Graphics.FromImage(thumbnail))
				{
					graphics.FillRectangle(System.Drawing.Brushes.White, 0, 0, 96, 96);
					graphics.DrawImage(original, new Rectangle(offsetX, offsetY, original.Width, original.Height));
					// 95 rather than 96 because DrawRectangle covers width+1 pixels, so the border
					// ends at the last pixel.
					graphics.DrawRectangle(System.Drawing.SystemPens.GrayText, 0, 0, 95, 95);
				}
			}

			var hBitmap = thumbnail.GetHbitmap();
			try
			{
				return Image.FromHbitmap(hBitmap);
			}
			finally
			{
				ImageUtility.ReleaseHandle(() => UnmanagedMethods.DeleteObject(hBitmap));
				thumbnail.Dispose();
			}
		}

		public static Image ResizeImage(Image originalImage, 
										Size newDimension,
										bool keepAspectRatio = true,
										Brush backgroundBrush = null,
										bool highQuality = false)
		{
			var newWidth = newDimension.Width;
			// Fit by width first, then by height if too tall. Integer division truncates. For
			// example, 200x100 into 50x50 gives 50x25, and 100x200 gives height 100 > 50, so it
			// becomes 25x50.
			var newHeight = keepAspectRatio ? originalImage.Height * newDimension.Width / originalImage.Width : newDimension.Height;

			if (keepAspectRatio && newHeight > newDimension.Height)
			{
				newWidth = originalImage.Width * newDimension.Height / originalImage.Height;
				newHeight = newDimension.Height;
			}

			// The output is always the full requested size. Margins left by keepAspectRatio stay
			// transparent unless a brush fills them.
			var newImage = new Bitmap(newDimension.Width, newDimension.Height);
			newImage.SetResolution(originalImage.HorizontalResolution, originalImage.VerticalResolution);

			using (Graphics graphics = Graphics.FromImage(newImage))
			{
				if (highQuality)
				{
					graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
					graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
					graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				}

				if (backgroundBrush != null)
				{
					graphics.FillRectangle(backgroundBrush, graphics.ClipBounds);
				}

				// Centres the scaled image inside the requested size.
				int left = (newDimension.Width - newWidth) / 2;
				int top = (newDimension.Height - newHeight) / 2;
				graphics.DrawImage(originalImage, left, top, newWidth, newHeight);
			}

			return newImage;
		}

		/// <summary>
		/// Converts to a 1 or 8 bpp palette image by blitting through a DIB section. GDI maps each
		/// source colour onto the palette built below.
		/// </summary>
		public static Bitmap ConvertToBitsPerPixel(Bitmap b, int bpp)
		{
			// bits per pixel must be 1 or 8
			switch (bpp)
			{
				case 1:
				case 8:
					int width = b.Width;
					int height = b.Height;

					// Create the source bitmap
					IntPtr memBmpBits = b.GetHbitmap();

					// Define the BITMAPINFO structure, note the array of colours that allows us to build images upto 8bpp
					UnmanagedMethods.BITMAPINFO bmi = new UnmanagedMethods.BITMAPINFO();
					// 40 is the size of the header part only, not the colour table.
					bmi.biSize = 40;
					bmi.biWidth = width;
					// A positive height gives a bottom-up DIB.
					bmi.biHeight = height;
					bmi.biPlanes = 1;
					bmi.biBitCount = (short)bpp;
					bmi.biCompression = UnmanagedMethods.BI_RGB;
					bmi.biSizeImage = (uint)(((width + 7) & 0xFFFFFFF8) * height / 8);
					bmi.biXPelsPerMeter = 1000000;  // not really important
					bmi.biYPelsPerMeter = 1000000;  // not really important
					// The palette size is 1 << bpp: 2 entries for 1 bpp, 256 for 8 bpp.
					uint uClrImportant = ((uint)(1 << bpp));
					bmi.biClrUsed = uClrImportant;
					bmi.biClrImportant = uClrImportant;
					// The array must be 256 long to match the marshalling SizeConst, whatever bpp
					// is.
					bmi.cols = new UInt32[256]; // always use 256 (4 bytes each = 1024 bytes)

					if (bpp == 1)
					{
						// for 1 bpp we define two colours
						bmi.cols[0] = UnmanagedMethods.MAKERGB(0, 0, 0);
						bmi.cols[1] = UnmanagedMethods.MAKERGB(255, 255, 255);
					}
					else
					{
						// for 8 bpp we build up a grey palette
						for (int i = 0; i < uClrImportant; i++)
						{
							bmi.cols[i] = UnmanagedMethods.MAKERGB(i, i, i);
						}
					}

					// Create a DIBSection based bitmap of the correct dimensions
					IntPtr memBits;
					// DIB_RGB_COLORS makes cols be read as RGB values rather than palette indices.
					IntPtr hbmDIB = UnmanagedMethods.CreateDIBSection(IntPtr.Zero, ref bmi, UnmanagedMethods.DIB_RGB_COLORS, out memBits, IntPtr.Zero, 0);

					// Get a device context
					IntPtr dc = UnmanagedMethods.GetDC(IntPtr.Zero);

					// Create 2 memory device contexts, select the source bitmap into one and the dest DIB into the other
					IntPtr memDC1 = UnmanagedMethods.CreateCompatibleDC(dc);
					// Each bitmap has to be selected into its own memory DC before BitBlt can copy
					// between them.
					UnmanagedMethods.SelectObject(memDC1, memBmpBits);
					IntPtr memDC2 = UnmanagedMethods.CreateCompatibleDC(dc);
					UnmanagedMethods.SelectObject(memDC2, hbmDIB);


					// Blit the source bitmap into the DIB
					UnmanagedMethods.BitBlt(memDC2, 0, 0, width, height, memDC1, 0, 0, UnmanagedMethods.SRCCOPY);

					// Retrieve the result into our Bitmap object
					Bitmap b2 = System.Drawing.Image.FromHbitmap(hbmDIB);

					// Cleanup
					UnmanagedMethods.DeleteDC(memDC1);
					// FromHbitmap has already made a managed copy, so the GDI handles can be
					// released afterwards.
					UnmanagedMethods.DeleteDC(memDC2);
					UnmanagedMethods.ReleaseDC(IntPtr.Zero, dc);
					UnmanagedMethods.DeleteObject(memBmpBits);
					UnmanagedMethods.DeleteObject(hbmDIB);
					// and return our new Bitmap
					return b2;
			}

			// Any bpp other than 1 or 8 ends here.
			throw new ArgumentException("1 or 8", "bpp");
		}

		private class UnmanagedMethods
		{
			// Fields
			internal const int SRCCOPY = 0xcc0020;
			internal const uint BI_RGB = 0;
			internal const uint DIB_RGB_COLORS = 0;

			// Methods
			[DllImport("SLImage", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
			internal static extern bool ConvertImageFileToPNG(string sourceName, string destName, int maxWidth, int maxHeight);

			[DllImport("SLImage", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.BStr)]
			internal static extern string GetOpenImageFileFilter();

			[DllImport("SLImage", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
			internal static extern IntPtr GetSpecialFolderLargeIcon(int specialFolder);

			[DllImport("gdi32.dll")]
			internal static extern bool DeleteObject(IntPtr hObject);

			[DllImport("user32.dll")]
			internal static extern bool DestroyIcon(IntPtr hIcon);

			[DllImport("user32.dll")]
			internal static extern IntPtr GetDC(IntPtr hwnd);

			[DllImport("gdi32.dll")]
			internal static extern IntPtr CreateCompatibleDC(IntPtr hdc);

			[DllImport("user32.dll")]
			internal static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);

			[DllImport("gdi32.dll")]
			internal static extern int DeleteDC(IntPtr hdc);

			[DllImport("gdi32.dll")]
			internal static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

			[DllImport("gdi32.dll")]
			internal static extern int BitBlt(IntPtr hdcDst, // handle to destination DC
										  int xDst, // x-coord of destination upper-left corner
										  int yDst, // y-coord of destination upper-left corner
										  int w, // width of destination rectangle
										  int h, // height of destination rectangle
										  IntPtr hdcSrc, // handle to source DC
										  int xSrc, // x-coordinate of source upper-left corner
										  int ySrc,	// y-coordinate of source upper-left corner
										  int rop // raster operation code
										  );

			[DllImport("gdi32.dll")]
			internal static extern IntPtr CreateDIBSection(
						IntPtr hdc, // handle to device context
						ref BITMAPINFO bmi,	// pointer to structure containing bitmap size,	format,	and colors
						uint Usage,	// color data type	indicator: RGB values or palette	indices
						out IntPtr bits,	// pointer to variable to receive a pointer to the	bitmap's bit	values
						IntPtr hSection, // optional handle to a file-mapping object
						uint dwOffset	// offset to the bitmap bit values within the file-mapping object
					  );

			/// <summary>
			/// Sequential layout keeps the fields in header order, with the 256-entry colour table
			/// inline straight after them.
			/// </summary>
			[StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
			internal struct BITMAPINFO
			{
				public uint biSize;
				public int biWidth;
				public int biHeight;
				public short biPlanes;
				public short biBitCount;
				public uint biCompression;
				public uint biSizeImage;
				public int biXPelsPerMeter;
				public int biYPelsPerMeter;
				public uint biClrUsed;
				public uint biClrImportant;
				[ MarshalAs(UnmanagedType.ByValArray, SizeConst=256)]
				public uint[] cols;
			}

			internal static uint MAKERGB(int r, int g, int b)
			{
				return (uint)((b & 0xff) | ((r & 0xff) << 8) | ((g & 0xff) << 16));
			}
		}
	}
}
