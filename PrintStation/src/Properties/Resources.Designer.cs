namespace PrintStation.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("PrintStation.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Batch {0}
        /// </summary>
        internal static string Control_BTBatch {
            get {
                return ResourceManager.GetString("Control_BTBatch", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cancel
        /// </summary>
        internal static string Control_Cancel {
            get {
                return ResourceManager.GetString("Control_Cancel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Print
        /// </summary>
        internal static string Control_Print {
            get {
                return ResourceManager.GetString("Control_Print", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Print Completed
        /// </summary>
        internal static string Control_PrintCompleted {
            get {
                return ResourceManager.GetString("Control_PrintCompleted", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Print Station
        /// </summary>
        internal static string Control_PrintStation {
            get {
                return ResourceManager.GetString("Control_PrintStation", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Run
        /// </summary>
        internal static string Control_Run {
            get {
                return ResourceManager.GetString("Control_Run", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Run Batch
        /// </summary>
        internal static string Control_RunBtBatch {
            get {
                return ResourceManager.GetString("Control_RunBtBatch", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Print the labels of this batch.
        /// </summary>
        internal static string Control_RunBtBatchDescription {
            get {
                return ResourceManager.GetString("Control_RunBtBatchDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Run this XML script.
        /// </summary>
        internal static string Control_RunXmlScriptDescription {
            get {
                return ResourceManager.GetString("Control_RunXmlScriptDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to XML Script {0}
        /// </summary>
        internal static string Control_XMLScript {
            get {
                return ResourceManager.GetString("Control_XMLScript", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Printing the batch...
        /// </summary>
        internal static string Message_RunBtBatchStatus {
            get {
                return ResourceManager.GetString("Message_RunBtBatchStatus", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Running the XML script...
        /// </summary>
        internal static string Message_RunXmlScriptStatus {
            get {
                return ResourceManager.GetString("Message_RunXmlScriptStatus", resourceCulture);
            }
        }
    }
}
