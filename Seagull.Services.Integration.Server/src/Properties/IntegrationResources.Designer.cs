namespace Seagull.Services.Integration.Server.Properties {
    using System;


    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class IntegrationResources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal IntegrationResources() {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Seagull.Services.Integration.Server.Properties.IntegrationResources", typeof(IntegrationResources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot start the integration: no integration with the GUID {0} was found.
        /// </summary>
        internal static string Msg_CanNotStartTriggerNotFound {
            get {
                return ResourceManager.GetString("Msg_CanNotStartTriggerNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot stop the integration: no integration with the GUID {0} was found.
        /// </summary>
        internal static string Msg_CanNotStopTriggerNotFound {
            get {
                return ResourceManager.GetString("Msg_CanNotStopTriggerNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to All integration files have been removed.
        /// </summary>
        internal static string Msg_IntegrationFile_AllRemoved {
            get {
                return ResourceManager.GetString("Msg_IntegrationFile_AllRemoved", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The integration file {0} is already deployed on {1}.
        /// </summary>
        internal static string Msg_IntegrationFile_AlreadyDeployed {
            get {
                return ResourceManager.GetString("Msg_IntegrationFile_AlreadyDeployed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The integration file {0} could not be loaded. Details: {1}
        /// </summary>
        internal static string Msg_IntegrationFile_LoadFailed {
            get {
                return ResourceManager.GetString("Msg_IntegrationFile_LoadFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The integration file is not valid XML. Details: {0}
        /// </summary>
        internal static string Msg_IntegrationFile_LoadFailed_XML_Invalid {
            get {
                return ResourceManager.GetString("Msg_IntegrationFile_LoadFailed_XML_Invalid", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The integration file {0} has been loaded.
        /// </summary>
        internal static string Msg_IntegrationFile_Loaded {
            get {
                return ResourceManager.GetString("Msg_IntegrationFile_Loaded", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The integration file could not be reloaded. Details: {0}
        /// </summary>
        internal static string Msg_IntegrationFile_ReloadFailed {
            get {
                return ResourceManager.GetString("Msg_IntegrationFile_ReloadFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The integration file could not be removed. Details: {0}
        /// </summary>
        internal static string Msg_IntegrationFile_RemoveFailed {
            get {
                return ResourceManager.GetString("Msg_IntegrationFile_RemoveFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The integration file {0} has been removed.
        /// </summary>
        internal static string Msg_IntegrationFile_Removed {
            get {
                return ResourceManager.GetString("Msg_IntegrationFile_Removed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Logging could not be initialized. Details: {0}
        /// </summary>
        internal static string Msg_Logging_InitializeFailed {
            get {
                return ResourceManager.GetString("Msg_Logging_InitializeFailed", resourceCulture);
            }
        }
    }
}
