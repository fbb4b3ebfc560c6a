namespace Seagull.Data.TextFileClient.Properties {
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        internal Resources() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Seagull.Data.TextFileClient.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        internal static string CodePageMissing {
            get {
                return ResourceManager.GetString("CodePageMissing", resourceCulture);
            }
        }
        internal static string DelimitationMissing {
            get {
                return ResourceManager.GetString("DelimitationMissing", resourceCulture);
            }
        }
        internal static string DelimitationValueUnknown {
            get {
                return ResourceManager.GetString("DelimitationValueUnknown", resourceCulture);
            }
        }
        internal static string DelimiterMissing {
            get {
                return ResourceManager.GetString("DelimiterMissing", resourceCulture);
            }
        }
        internal static string FieldNameMissing {
            get {
                return ResourceManager.GetString("FieldNameMissing", resourceCulture);
            }
        }
        internal static string FieldWidthMissing {
            get {
                return ResourceManager.GetString("FieldWidthMissing", resourceCulture);
            }
        }
        internal static string FilePathNotSupported {
            get {
                return ResourceManager.GetString("FilePathNotSupported", resourceCulture);
            }
        }
        internal static string FirstRecordIsHeaderMissing {
            get {
                return ResourceManager.GetString("FirstRecordIsHeaderMissing", resourceCulture);
            }
        }
        internal static string PathNameMissing {
            get {
                return ResourceManager.GetString("PathNameMissing", resourceCulture);
            }
        }
        internal static string UnknownError {
            get {
                return ResourceManager.GetString("UnknownError", resourceCulture);
            }
        }
    }
}
