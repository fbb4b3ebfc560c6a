namespace Seagull.Framework.Properties {
	using System;
	using System.Reflection;
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Globalization;
	using System.Resources;

	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCode]
	internal class Resources {

		private static ResourceManager resourceMan;
		private static CultureInfo resourceCulture;

		internal Resources() {
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					ResourceManager temp = new ResourceManager("Seagull.Framework.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture {
			get {
				return resourceCulture;
			}
			set {
				resourceCulture = value;
			}
		}
		internal static System.Drawing.Bitmap About {
			get {
				object obj = ResourceManager.GetObject("About", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		internal static string Architecture32 {
			get {
				return ResourceManager.GetString("Architecture32", resourceCulture);
			}
		}

		internal static string Architecture64 {
			get {
				return ResourceManager.GetString("Architecture64", resourceCulture);
			}
		}

		internal static System.Drawing.Bitmap Copy {
			get {
				object obj = ResourceManager.GetObject("Copy", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		internal static string DefaultBtName {
			get {
				return ResourceManager.GetString("DefaultBtName", resourceCulture);
			}
		}

		internal static string IDS_SF_BYTES_SUFFIX {
			get {
				return ResourceManager.GetString("IDS_SF_BYTES_SUFFIX", resourceCulture);
			}
		}

		internal static string IDS_SF_GBYTES_SUFFIX {
			get {
				return ResourceManager.GetString("IDS_SF_GBYTES_SUFFIX", resourceCulture);
			}
		}

		internal static string IDS_SF_KBYTES_SUFFIX {
			get {
				return ResourceManager.GetString("IDS_SF_KBYTES_SUFFIX", resourceCulture);
			}
		}

		internal static string IDS_SF_MBYTES_SUFFIX {
			get {
				return ResourceManager.GetString("IDS_SF_MBYTES_SUFFIX", resourceCulture);
			}
		}

		internal static string IDS_SF_PBYTES_SUFFIX {
			get {
				return ResourceManager.GetString("IDS_SF_PBYTES_SUFFIX", resourceCulture);
			}
		}

		internal static string IDS_SF_TBYTES_SUFFIX {
			get {
				return ResourceManager.GetString("IDS_SF_TBYTES_SUFFIX", resourceCulture);
			}
		}

		internal static string Msg_DictionaryItemTypeNotFound {
			get {
				return ResourceManager.GetString("Msg_DictionaryItemTypeNotFound", resourceCulture);
			}
		}

		internal static string Msg_DictionaryItemTypeNotSpecified {
			get {
				return ResourceManager.GetString("Msg_DictionaryItemTypeNotSpecified", resourceCulture);
			}
		}

		internal static string Msg_RecoverableMessageQueue_NullID {
			get {
				return ResourceManager.GetString("Msg_RecoverableMessageQueue_NullID", resourceCulture);
			}
		}

		internal static string Msg_RecoverableMessageQueue_UnableToAddMsg {
			get {
				return ResourceManager.GetString("Msg_RecoverableMessageQueue_UnableToAddMsg", resourceCulture);
			}
		}

		internal static string Msg_RecoverableMessageQueue_UnableToRemoveMsg {
			get {
				return ResourceManager.GetString("Msg_RecoverableMessageQueue_UnableToRemoveMsg", resourceCulture);
			}
		}

		internal static string Msg_ServiceHost_AppDomainInstanceFailed {
			get {
				return ResourceManager.GetString("Msg_ServiceHost_AppDomainInstanceFailed", resourceCulture);
			}
		}

		internal static string Msg_ServiceHost_ServiceStartFailed {
			get {
				return ResourceManager.GetString("Msg_ServiceHost_ServiceStartFailed", resourceCulture);
			}
		}

		internal static string Msg_ServiceHost_ServiceStopFailed {
			get {
				return ResourceManager.GetString("Msg_ServiceHost_ServiceStopFailed", resourceCulture);
			}
		}

		internal static string Msg_ServiceHost_ServiceTypeNotFound {
			get {
				return ResourceManager.GetString("Msg_ServiceHost_ServiceTypeNotFound", resourceCulture);
			}
		}

		internal static string Msg_VariableDictionaryFieldReadValueError {
			get {
				return ResourceManager.GetString("Msg_VariableDictionaryFieldReadValueError", resourceCulture);
			}
		}

		internal static System.Drawing.Bitmap Progress {
			get {
				object obj = ResourceManager.GetObject("Progress", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		internal static System.Drawing.Bitmap Splash {
			get {
				object obj = ResourceManager.GetObject("Splash", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
	}
}
