namespace Seagull.Forms.Controls.Properties {
	using System;
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Globalization;
	using System.Resources;

	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCode]
	internal class Resources {

		private static ResourceManager resourceMan;
		private static CultureInfo resourceCulture;

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					resourceMan = new ResourceManager("Seagull.Forms.Controls.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture {
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		internal static System.Drawing.Bitmap AdjustImage {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("AdjustImage", resourceCulture); }
		}

		internal static System.Drawing.Bitmap CaptureImage {
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("CaptureImage", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Capture.</summary>
		internal static string IdsCapture {
			get { return ResourceManager.GetString("IdsCapture", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to &Capture.</summary>
		internal static string IdsCapture_ {
			get { return ResourceManager.GetString("IdsCapture_", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Image Capture.</summary>
		internal static string IdsImageCapture {
			get { return ResourceManager.GetString("IdsImageCapture", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to No image capture device is selected..</summary>
		internal static string IdsImageCaptureDeviceNotSelected {
			get { return ResourceManager.GetString("IdsImageCaptureDeviceNotSelected", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to The image could not be captured..</summary>
		internal static string IdsImageCaptureFailed {
			get { return ResourceManager.GetString("IdsImageCaptureFailed", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to The image capture device is not available..</summary>
		internal static string IdsInvalidImageCaptureDevice {
			get { return ResourceManager.GetString("IdsInvalidImageCaptureDevice", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Redo.</summary>
		internal static string IdsRedo {
			get { return ResourceManager.GetString("IdsRedo", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to &Select.</summary>
		internal static string IdsSelect_ {
			get { return ResourceManager.GetString("IdsSelect_", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to BarTender Error.</summary>
		internal static string BarTenderErrorTitle {
			get { return ResourceManager.GetString("BarTenderErrorTitle", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to The record selection is not valid..</summary>
		internal static string InvalidRecordSelection {
			get { return ResourceManager.GetString("InvalidRecordSelection", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to Quantity.</summary>
		internal static string Quantity {
			get { return ResourceManager.GetString("Quantity", resourceCulture); }
		}

		/// <summary>Looks up a localized string similar to e.g. 1-3,5.</summary>
		internal static string SelectedRecordsExample {
			get { return ResourceManager.GetString("SelectedRecordsExample", resourceCulture); }
		}
	}
}
