/*
 * Handles an image-capture field on a data-entry form. ParseProperties reads the capture type,
 * preview border, face-detection options and preview colour from the form's ImageCaptureSettings
 * XML, on top of defaults from InitializeProperties. The other methods work on the image file that
 * ImagePath points to. HandleEXIFOrientation rewrites that file in place so its pixels match its
 * EXIF orientation, while Crop and DoAutomaticFaceDetectionCrop write a cropped copy beside it and
 * publish that copy's app-relative URL in CroppedImagePath. Each file operation maps ImagePath
 * through HttpContext.Current, so it needs a live web request, and each one logs failures and
 * returns a bool rather than throwing.
 */
using System;
using System.Xml.Linq;
using System.Drawing;
using System.Web;
using System.IO;
using System.Globalization;
using Seagull.IO;
using Seagull.Security;
using Seagull.Forms.Controls;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
	public class DataEntryImageCaptureControl : DataEntryControl
	{
		/// <summary>
		/// Set from ImageCaptureType in ParseProperties and FileBrowser by default.
		/// </summary>
		public CaptureTypes CaptureType { get; set; }

		public BorderStyles BorderStyle { get; set; }

		public bool EnableFaceDetection { get; set; }

		public int FaceDetectionMarginLeft { get; set; }

		public int FaceDetectionMarginRight { get; set; }

		public int FaceDetectionMarginTop { get; set; }

		public int FaceDetectionMarginBottom { get; set; }

		/// <summary>
		/// The crop rectangle in source pixels; within this class only DoAutomaticFaceDetectionCrop
		/// writes it, clamped to the image bounds.
		/// </summary>
		public int CropX { get; set; }

		public int CropY { get; set; }

		public int CropWidth { get; set; }

		public int CropHeight { get; set; }

		/// <summary>
		/// App-relative virtual path, mapped with Server.MapPath, of the uploaded image that the
		/// crop and orientation methods read.
		/// </summary>
		public string ImagePath { get; set; }

		/// <summary>
		/// App-relative URL of the last cropped copy; it is emptied at the start of every crop
		/// attempt, so it stays empty whenever that attempt fails.
		/// </summary>
		public string CroppedImagePath { get; set; }

		public DataEntryImageCaptureControl(XArchive documentArchive, XElement dataEntryFormElement, XElement dataSourceElement, ReadingOrders defaultReadingOrder, String tempFilesPath)
			: base(documentArchive, dataEntryFormElement, dataSourceElement, defaultReadingOrder, tempFilesPath)
		{

		}

		/// <summary>
		/// This constructor gets no XML to parse, so it applies the defaults directly.
		/// </summary>
		public DataEntryImageCaptureControl()
		{
			InitializeProperties();
		}

		public override bool IsInputControl()
		{
			return true;
		}

		public override string GetInputControlClientID()
		{
			// For example, ID 5 gives "ImageCapture_5_TextBox0_Input".
			return "ImageCapture_" + ID.ToString() + "_TextBox0_Input";
		}

		/// <summary>
		/// Returns true only when face detection is enabled, the image exists, DetectFace reports a
		/// face and the cropped copy is saved; CroppedImagePath and the Crop* properties are then
		/// updated. Any other outcome returns false and leaves the Crop* properties as they were.
		/// </summary>
		public bool DoAutomaticFaceDetectionCrop()
		{
			// Clear the current crop image path
			CroppedImagePath = String.Empty;

			// CHECK FACE DETECTION ENABLED
			if (!EnableFaceDetection)
			{
				return false;
			}

			if (String.IsNullOrEmpty(ImagePath))
			{
				Log.Error("Image crop called for {0}, but no image has been saved", ID);
				return false;
			}

			// CALCULATE PATHS
			string sourceImagePath = HttpContext.Current.Server.MapPath(ImagePath);

			if (!System.IO.File.Exists(sourceImagePath))
			{
				Log.Error("Image crop called for {0}, but original image {1} no longer exists", ID, sourceImagePath);
				return false;
			}

			// DETECT FACE, GET CROP
			// PERFORM CROP
			try
			{
				using (var bitmap = Image.FromFile(sourceImagePath) as Bitmap)
				{
					Image croppedImage;
					Rectangle faceDetectionRectangle;

					// DetectFace gets the four margins and returns both a face rectangle and an
					// already cropped image; the rectangle is used only to fill in the Crop*
					// properties below.
					bool faceDetectedAndCropped = ControlUtility.DetectFace(
						bitmap,
						FaceDetectionMarginLeft,
						FaceDetectionMarginRight,
						FaceDetectionMarginTop,
						FaceDetectionMarginBottom,
						out faceDetectionRectangle,
						out croppedImage);

					if (faceDetectedAndCropped)
					{
						// calculate the path of the cropped image
						string destinationImagePath = sourceImagePath.Replace("original", "cropped");

						croppedImage.Save(destinationImagePath, bitmap.RawFormat);
						croppedImage.Dispose();

						// calculate the URL of the cropped image
						string basePath = HttpContext.Current.Server.MapPath("~").TrimEnd('/');
						string basePathForUrl = basePath.TrimEnd('\\');
						string url = destinationImagePath.Replace(basePathForUrl, "~").Replace('\\', '/');

						CroppedImagePath = url;

						// Also, update control crop properties
						UpdateCropDimensionsAfterFaceDetection(faceDetectionRectangle, bitmap.Width, bitmap.Height);

						return true;
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions from loading, detection or saving are logged and fall through to the
				// false return.
				Log.Exception(ex, "Failed to perform face detection for {0}", sourceImagePath);
			}

			return false;
		}

		/// <summary>
		/// Clamps the detected rectangle so the Crop* properties describe a region inside the
		/// image. Example: rectangle X=-10, Y=20, 100x100 on an 80x100 image gives CropX=0,
		/// CropY=20, right min(90,80)=80, bottom min(120,100)=100, so CropWidth=80 and
		/// CropHeight=80.
		/// </summary>
		private void UpdateCropDimensionsAfterFaceDetection(Rectangle faceDetectionRectangle, int originalImageWidth, int originalImageHeight)
		{
			// ensure cropX is not less than zero
			CropX = faceDetectionRectangle.X < 0 ? 0 : faceDetectionRectangle.X;

			// ensure cropY is not less than zero
			CropY = faceDetectionRectangle.Y < 0 ? 0 : faceDetectionRectangle.Y;

			// ensure cropBottom is not greater than image height
			int cropBottom = faceDetectionRectangle.Bottom > originalImageHeight ? originalImageHeight : faceDetectionRectangle.Bottom;

			// ensure cropRight is not greater than image width
			int cropRight = faceDetectionRectangle.Right > originalImageWidth ? originalImageWidth : faceDetectionRectangle.Right;

			CropWidth = cropRight - CropX;
			CropHeight = cropBottom - CropY;
		}

		/// <summary>
		/// Crops to a rectangle the caller supplies in source pixels, ignoring EnableFaceDetection
		/// and the Crop* properties. Returns true only after the copy is saved and CroppedImagePath
		/// is set.
		/// </summary>
		public bool Crop(Rectangle cropRectangle)
		{
			// Clear the current crop image path
			CroppedImagePath = String.Empty;

			if (String.IsNullOrEmpty(ImagePath))
			{
				Log.Error("Image crop called for {0}, but no image has been saved", ID);
				return false;
			}

			// CALCULATE PATHS
			string sourceImagePath = HttpContext.Current.Server.MapPath(ImagePath);

			if (!System.IO.File.Exists(sourceImagePath))
			{
				Log.Error("Image crop called for {0}, but original image {1} no longer exists", ID, sourceImagePath);
				return false;
			}

			string destinationImagePath = sourceImagePath.Replace("original", "cropped");

			// LOAD SOURCE IMAGE

			// PERFORM CROP
			try
			{
				using (Image sourceImage = Image.FromFile(sourceImagePath))
				{
					// Rejects rectangles that run past the right or bottom edge: on an 800x600
					// image, X=700 with Width=200 reaches 900, so the method returns false.
					if (sourceImage == null || sourceImage.Width < cropRectangle.X + cropRectangle.Width || sourceImage.Height < cropRectangle.Y + cropRectangle.Height)
					{
						Log.Error("Failed to crop image. Either failed to read in original image, or rejected due to image bounds.");
						return false;
					}

					// The new bitmap is exactly the crop size, so drawing the source rectangle
					// into destRect copies those pixels one to one.
					using (Bitmap destinationBitmap = new Bitmap(cropRectangle.Width, cropRectangle.Height))
					{
						using (Graphics g = Graphics.FromImage(destinationBitmap))
						{
							Rectangle destRect = new Rectangle(0, 0, destinationBitmap.Width, destinationBitmap.Height);
							g.DrawImage(sourceImage, destRect, cropRectangle, GraphicsUnit.Pixel);
						}

						// The copy is saved in the source's own format, so it keeps the original's
						// file type.
						destinationBitmap.Save(destinationImagePath, sourceImage.RawFormat);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Exception(ex, "Failed to crop image {0}. X={1},Y={2},Width={3},Height={4}", sourceImagePath, cropRectangle.X, cropRectangle.Y, cropRectangle.Width, cropRectangle.Height);
				return false;
			}
			
			// CALCULATE URL
			string basePath = HttpContext.Current.Server.MapPath("~").TrimEnd('/');
			string basePathForUrl = basePath.TrimEnd('\\');
			// Turns the physical path back into a URL by replacing the application root with "~"
			// and backslashes with slashes: with root C:\App and file C:\App\Images\a_cropped.png
			// the result is ~/Images/a_cropped.png.
			string url = destinationImagePath.Replace(basePathForUrl, "~").Replace('\\', '/');
			
			// UPDATE PROPERTY
			CroppedImagePath = url;
			return true;
		}

		/// <summary>
		/// Returns true when no change is needed (no orientation tag, value 1 or an unknown value)
		/// or after the file is rewritten. Returns false only when ImagePath is empty, the file is
		/// missing or an exception occurs.
		/// </summary>
		public bool HandleEXIFOrientation()
		{
			if (String.IsNullOrEmpty(ImagePath))
			{
				return false;
			}

			// CALCULATE PATH
			string filePath = HttpContext.Current.Server.MapPath(ImagePath);

			if (!System.IO.File.Exists(filePath))
			{
				return false;
			}


			// READ AND ROTATE IMAGE
			try
			{				
				// http://www.codeproject.com/Articles/89968/Rotating-3D-Product-Images-Using-jQuery-PHP-and-GD
				using (Image image = Image.FromFile(filePath))
				{
					// Images without the orientation tag (274) are left untouched.
					if (Array.IndexOf(image.PropertyIdList, 274) == -1)
					{
						return true;
					}					

					// Only the first byte of the tag value is read and matched against 1 to 8.
					int orientation = image.GetPropertyItem(274).Value[0];

					// Each of the values 2 to 8 maps to the RotateFlip that undoes that EXIF
					// orientation; values 2, 4, 5 and 7 also mirror the image.
					switch (orientation)
					{
						case 1:
							// No rotation required.
							return true;
						case 2:
							image.RotateFlip(RotateFlipType.RotateNoneFlipX);
							break;
						case 3:
							image.RotateFlip(RotateFlipType.Rotate180FlipNone);
							break;
						case 4:
							image.RotateFlip(RotateFlipType.Rotate180FlipX);
							break;
						case 5:
							image.RotateFlip(RotateFlipType.Rotate90FlipX);
							break;
						case 6:
							image.RotateFlip(RotateFlipType.Rotate90FlipNone);
							break;
						case 7:
							image.RotateFlip(RotateFlipType.Rotate270FlipX);
							break;
						case 8:
							image.RotateFlip(RotateFlipType.Rotate270FlipNone);
							break;
						default:
							return true;
					}

					// Removed: Can leave the EXIF orientation intact, because the actual pixel data
					// has now been rotated, but some applications/libraries (i.e. ASPxCallback.ashx) 
					// double-rotate the data (once manually and once relying on EXIF). 
					// Happiness came when we removed the orientation tag.
					image.RemovePropertyItem(274);

					// WE CANNOT SAVE TO THE SOURCE FILE DIRECTLY - need to go through a temporary file
					image.Save(filePath + "_", image.RawFormat);
				}

				// This runs after the using block has disposed the image and released the file.
				// The original is moved aside, the temporary copy takes its name, and then the
				// backup is deleted.
				System.IO.File.Move(filePath, filePath + "__");
				System.IO.File.Move(filePath + "_", filePath);
				System.IO.File.Delete(filePath + "__");
				return true;
			}
			catch (Exception ex)
			{
				Log.Exception(ex, "Failed to handle EXIF rotation");
				return false;
			}			
		}

		protected override void ParseProperties()
		{
			base.ParseProperties();

			// Set defaults so that they always have values even for saved documents
			InitializeProperties();



			// PARSE settings

			// ImageCaptureSettings
			XElement imageCaptureSettingsElement = _dataEntryFormElement.Element("ImageCaptureSettings");

			// If ImageCaptureSettings is missing, every default from InitializeProperties stays.
			if (imageCaptureSettingsElement != null)
			{
				// ImageCaptureType (FileBrowser, ScannerOrCamera)
				XElement imageCaptureTypeElement = imageCaptureSettingsElement.Element("ImageCaptureType");

				if (imageCaptureTypeElement != null)
				{
					// Matching ignores case, and unrecognised values keep the default.
					switch (imageCaptureTypeElement.Value.ToLowerInvariant())
					{
						case "filebrowser":
							CaptureType = CaptureTypes.FileBrowser;
							break;
						case "scannerorcamera":
							CaptureType = CaptureTypes.ScannerOrCamera;
							break;
						// otherwise remain with default
					}
				}


				// PreviewBorderStyle (None, FixedSingle, Fixed3D)
				XElement borderStyleElement = imageCaptureSettingsElement.Element("PreviewBorderStyle");

				if (borderStyleElement != null)
				{
					switch (borderStyleElement.Value.ToLowerInvariant())
					{
						case "none":
							BorderStyle = BorderStyles.None;
							break;
						case "fixed3d":
							BorderStyle = BorderStyles.Fixed3D;
							break;
						case "fixedsingle":
							BorderStyle = BorderStyles.FixedSingle;
							break;
						// otherwise remain with default
					}
				}


				// EnableFaceDetection (false, true)
				XElement enableFaceDetectionElement = imageCaptureSettingsElement.Element("EnableFaceDetection");

				if (enableFaceDetectionElement != null)
				{
					bool enableFaceDetection = false;

					// An unparsable value keeps the default, false.
					if (Boolean.TryParse(enableFaceDetectionElement.Value, out enableFaceDetection))
					{
						EnableFaceDetection = enableFaceDetection;
					}

					// FaceDetectionOptions
					XElement faceDetectionOptionsElement = imageCaptureSettingsElement.Element("FaceDetectionOptions");

					// Margins are read only when an EnableFaceDetection element exists, even if
					// that element parses as false.
					if (faceDetectionOptionsElement != null)
					{
						XElement leftMarginElement = faceDetectionOptionsElement.Element("LeftMargin");
						XElement rightMarginElement = faceDetectionOptionsElement.Element("RightMargin");
						XElement topMarginElement = faceDetectionOptionsElement.Element("TopMargin");
						XElement bottomMarginElement = faceDetectionOptionsElement.Element("BottomMargin");

						// default values
						int leftMargin = 0;
						int rightMargin = 0;
						int topMargin = 0;
						int bottomMargin = 0;

						// int.TryParse sets its output to 0 on failure, so a missing or unparsable
						// margin ends up as 0.
						if (leftMarginElement != null)
						{
							int.TryParse(leftMarginElement.Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out leftMargin);
						}

						if (rightMarginElement != null)
						{
							int.TryParse(rightMarginElement.Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out rightMargin);
						}

						if (topMarginElement != null)
						{
							int.TryParse(topMarginElement.Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out topMargin);
						}

						if (bottomMarginElement != null)
						{
							int.TryParse(bottomMarginElement.Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out bottomMargin);
						}

						FaceDetectionMarginLeft = leftMargin;
						FaceDetectionMarginRight = rightMargin;
						FaceDetectionMarginTop = topMargin;
						FaceDetectionMarginBottom = bottomMargin;
					}
				}				


				// PreviewBackColor
				XElement previewBackColorElement = imageCaptureSettingsElement.Element("PreviewBackColor");

				if (previewBackColorElement != null)
				{
					int a = 0, r = 0, g = 0, b = 0;
					bool auto = true;

					var aElement = previewBackColorElement.Element("A");
					var rElement = previewBackColorElement.Element("R");
					var gElement = previewBackColorElement.Element("G");
					var bElement = previewBackColorElement.Element("B");
					var autoElement = previewBackColorElement.Element("Auto");

					if (aElement != null)
					{
						int.TryParse(aElement.Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out a);
					}

					if (rElement != null)
					{
						int.TryParse(rElement.Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out r);
					}

					if (gElement != null)
					{
						int.TryParse(gElement.Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out g);
					}

					if (bElement != null)
					{
						int.TryParse(bElement.Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out b);
					}

					// bool.TryParse sets auto to false when the text does not parse, so an
					// unreadable Auto element switches the preview to the explicit ARGB colour.
					if (autoElement != null)
					{
						bool.TryParse(autoElement.Value, out auto);
					}

					// Auto gives a transparent preview background; otherwise the parsed components
					// form the colour.
					if (auto)
					{
						BackColor = System.Drawing.Color.Transparent;
					}
					else
					{
						BackColor = System.Drawing.Color.FromArgb(a, r, g, b);
					}

					// The raw components are stored even in auto mode, so the chosen colour is
					// kept alongside the transparent BackColor.
					BackColorA = a;
					BackColorR = r;
					BackColorG = g;
					BackColorB = b;
					BackColorAuto = auto;
				}
			}
		}

		/// <summary>
		/// Resets the XML-driven settings and the crop values to defaults; CroppedImagePath and
		/// BackColor are left as they are.
		/// </summary>
		private void InitializeProperties()
		{
			CaptureType = CaptureTypes.FileBrowser;
			BorderStyle = BorderStyles.None;
			EnableFaceDetection = false;
			FaceDetectionMarginLeft = 0;
			FaceDetectionMarginRight = 0;
			FaceDetectionMarginTop = 0;
			FaceDetectionMarginBottom = 0;
			CropX = 0;
			CropY = 0;
			CropWidth = 0;
			CropHeight = 0;
			ImagePath = String.Empty;
			BackColorA = 0;
			BackColorR = 0;
			BackColorG = 0;
			BackColorB = 0;
			BackColorAuto = true;
		}

		public enum CaptureTypes
		{
			ScannerOrCamera,
			FileBrowser
		}

		public enum BorderStyles
		{
			None,
			FixedSingle,
			Fixed3D
		}
		
		public int BackColorA { get; set; }

		public int BackColorR { get; set; }

		public int BackColorG { get; set; }

		public int BackColorB { get; set; }

		public bool BackColorAuto { get; set; }

	}
}
