namespace Seagull.CloudStorage.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Seagull.CloudStorage.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>Looks up a localized string similar to The Dropbox account "{0}" needs to be authorized again..</summary>
        internal static string Msg_DropboxAccount_NeedAuthorization {
            get { return ResourceManager.GetString("Msg_DropboxAccount_NeedAuthorization", Culture); }
        }

        /// <summary>Looks up a localized string similar to The Dropbox account "{0}" was not found..</summary>
        internal static string Msg_DropboxAccount_NotFound {
            get { return ResourceManager.GetString("Msg_DropboxAccount_NotFound", Culture); }
        }

        /// <summary>Looks up a localized string similar to The cloud storage account service is not available, so the Dropbox account "{0}" can not be reached..</summary>
        internal static string Msg_Dropbox_NoServiceAvailable {
            get { return ResourceManager.GetString("Msg_Dropbox_NoServiceAvailable", Culture); }
        }

        /// <summary>Looks up a localized string similar to &lt;html&gt;&lt;body&gt;&lt;p&gt;Dropbox authorization is complete. You can close this window.&lt;/p&gt;&lt;/body&gt;&lt;/html&gt;.</summary>
        internal static string Dropbox_Authentication_ResponseHTML {
            get { return ResourceManager.GetString("Dropbox_Authentication_ResponseHTML", Culture); }
        }
    }
}
