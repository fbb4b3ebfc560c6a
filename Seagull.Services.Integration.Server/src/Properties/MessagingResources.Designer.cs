namespace Seagull.Services.Integration.Server.Properties {
    using System;


    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class MessagingResources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal MessagingResources() {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Seagull.Services.Integration.Server.Properties.MessagingResources", typeof(MessagingResources).Assembly);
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
        ///   Looks up a localized string similar to Unable to process the queued message. Details: {0} Message: {1}
        /// </summary>
        internal static string Msg_UnableToProcessQueueMessage {
            get {
                return ResourceManager.GetString("Msg_UnableToProcessQueueMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unable to refresh the messaging clients. Details: {0}
        /// </summary>
        internal static string Msg_UnableToRefreshClients {
            get {
                return ResourceManager.GetString("Msg_UnableToRefreshClients", resourceCulture);
            }
        }
    }
}
