using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace Seagull.Security
{
    /// <summary>
    /// Entry point of the security library: the permission catalogue, the security settings (read
    /// and written through StorageManager, kept current by SecurityDocCache) and the permission
    /// checks for the current or a named user (through PermissionCache).
    /// </summary>
    public sealed class SecurityManager
    {
        /// <summary>
        /// A file whose security descriptor (SDDL) a caller asks for, with the rights it requests.
        /// </summary>
        public class FileSecurityQuery
        {
            public string path;
            public uint requested;
            public uint allowed;
            public string sddl;

            public FileSecurityQuery()
            {
            }

            public FileSecurityQuery(string path, uint requested)
            {
                this.path = path;
                this.requested = requested;
            }
        }

        /// <summary>
        /// Salt of the key derivation (PBKDF2) of the encryption keys in the settings.
        /// </summary>
        internal static readonly byte[] Salt = Encoding.UTF8.GetBytes("Seagull.Security.EncryptionKey");

        internal static readonly SecurityPermissions PermissionInfo = new SecurityPermissions();
        internal static readonly DynamicPermissionSupport Dynamic = new DynamicPermissionSupport();
        internal static readonly StorageManager Storage = new StorageManager();

        private static readonly Lazy<SecurityDocCache> _docCache =
            new Lazy<SecurityDocCache>(() => new SecurityDocCache(Storage));
        private static readonly Lazy<SecurityManager> _instance =
            new Lazy<SecurityManager>(() => new SecurityManager());
        private static bool _dynamicLoaded;

        private readonly PermissionCache _permissionCache = new PermissionCache();
        private readonly Timer _updateTimer;
        private SecurityXmlDoc _cachedDocument;
        private readonly object _cacheLock = new object();

        private SecurityManager()
        {
            // Once a minute: look for a newer database copy and refresh the users' cached rights
            // (PermissionCache decides which are due).
            _updateTimer = new Timer(_ =>
            {
                _docCache.Value.PollDatabase();
                _permissionCache.UpdatePermissions();
            }, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
        }

        public static SecurityManager Instance
        {
            get { return _instance.Value; }
        }

        public static Dictionary<SecurityApplication, string> ApplicationNames
        {
            get { return PermissionInfo.ApplicationNames; }
        }

        public static Dictionary<SecurityPermission, string> PermissionNames
        {
            get { return PermissionInfo.PermissionNames; }
        }

        #region Catalogue

        public static uint GetPermissionBit(SecurityPermission permission)
        {
            return PermissionCache.GetPackedPermissionBit(permission);
        }

        public static SecurityApplication GetSecurityApplication(SecurityPermission permission)
        {
            return PermissionCache.GetSecurityApplication(permission);
        }

        public static string SecurityPermissionText(SecurityPermission permission)
        {
            string text;
            return PermissionNames.TryGetValue(permission, out text) ? text : permission.ToString();
        }

        public static string SecurityApplicationText(SecurityApplication application)
        {
            string text;
            return ApplicationNames.TryGetValue(application, out text) ? text : application.ToString();
        }

        public static string SecurityApplicationText(SecurityPermission permission)
        {
            return SecurityApplicationText(GetSecurityApplication(permission));
        }

        /// <summary>
        /// The rights listed with a right (see SecurityPermissions.ImpliedPermissions), or null.
        /// </summary>
        public static SecurityPermission[] ImpliedPermissions(SecurityPermission permission)
        {
            SecurityPermission[] implied;
            return PermissionInfo.ImpliedPermissions.TryGetValue(permission, out implied) ? implied : null;
        }

        public static uint GetDefaultApplicationPermissions(SecurityApplication application)
        {
            return PermissionInfo.GetDefaultApplicationPermissions(application);
        }

        /// <summary>
        /// The application's rights from the catalogue, with or without the hidden ones, and with
        /// or without the dynamic (file-state) ones.
        /// </summary>
        public static IEnumerable<SecurityPermission> GetAllPermissionsForApplication(SecurityApplication application,
                                                                                      bool includeHidden, bool includeDynamic)
        {
            var permissions = PermissionNames.Keys.Where(p => GetSecurityApplication(p) == application);
            if (!includeHidden)
            {
                permissions = permissions.Except(PermissionInfo.HiddenPermissions);
            }
            if (includeDynamic)
            {
                permissions = permissions.Union(Dynamic.GetAllPermissions(application));
            }
            return permissions.Distinct().ToList();
        }

        /// <summary>
        /// Reads the file states from the System Database again (force), or the first time only.
        /// </summary>
        public static void RefreshDynamicPermissions(bool force)
        {
            if (force || !_dynamicLoaded)
            {
                Dynamic.RefreshDynamicPermissions(PermissionNames);
                _dynamicLoaded = true;
            }
        }

        #endregion

        #region Settings

        /// <summary>
        /// The settings in force, reloaded when the local file or the database copy changed.
        /// </summary>
        public static SecurityXmlDoc GetUpdatedDocument()
        {
            bool updated = false;
            return _docCache.Value.GetUpdatedDocument(ref updated);
        }

        /// <summary>
        /// A fresh copy of the settings, read from their store, for editing.
        /// </summary>
        public static SecurityXmlDoc GetSecurityXmlDocument()
        {
            return Storage.GetSecurityXmlDocument();
        }

        /// <summary>
        /// Saves the settings to the store they name; this process's checks use them at once.
        /// </summary>
        public static void WriteUpdatedSecurityXmlDocument(SecurityXmlDoc document)
        {
            Storage.Save(document);
            _docCache.Value.Invalidate();
        }

        public static bool IsLocalSecurityFile(string file)
        {
            return Storage.IsLocalSecurityFile(file);
        }

        #endregion

        #region Checks

        /// <summary>
        /// Use TCP instead of the local channel to reach the System Database service.
        /// </summary>
        public void ConnectTcp()
        {
            SystemDatabase.ConnectTcp = true;
        }

        public bool HasPermission(SecurityPermission permission)
        {
            return UserHasPermission(WindowsIdentity.GetCurrent().Name, false, permission);
        }

        /// <summary>
        /// The check made for a window; overridden is true when another user's credentials
        /// granted it, which needs a login-override prompt this library does not show.
        /// </summary>
        public bool HasPermission(SecurityPermission permission, IntPtr owner, bool showOverridePrompt, out bool overridden)
        {
            overridden = false;
            return HasPermission(permission);
        }

        /// <summary>
        /// True when the current user has the right, or could obtain it by a login override.
        /// </summary>
        public bool HasPotentialPermission(SecurityPermission permission)
        {
            return HasPermission(permission) || GetUpdatedDocument().SecurityOptions.AllowLoginOverride;
        }

        /// <summary>
        /// Domain accounts are held by SID in the settings, so a domain user is checked by SID
        /// where the name resolves to one.
        /// </summary>
        public bool UserHasPermission(string userName, bool isDomainUser, SecurityPermission permission)
        {
            EnsureCache();
            if (isDomainUser)
            {
                try
                {
                    string sid = new NTAccount(userName).Translate(typeof(SecurityIdentifier)).Value;
                    return _permissionCache.userHasPermissionBySID(sid, permission);
                }
                catch (Exception)
                {
                }
            }
            return _permissionCache.userHasPermission(userName, permission);
        }

        /// <summary>
        /// Checks the rights of the account given by SID while logged on as the given user.
        /// </summary>
        public bool ImpersonateUserHasEffectivePermission(string sid, string userName, string password, string domain,
                                                          SecurityPermission permission)
        {
            EnsureCache();
            return _permissionCache.impersonateUserHasPermission(sid, userName, password, domain, permission);
        }

        public IEnumerable<SecurityPermission> GetCurrentUserEffectivePermissions()
        {
            RefreshDynamicPermissions(false);
            return PermissionNames.Keys.Where(HasPermission).ToList();
        }

        /// <summary>
        /// Rebuilds the cached access lists whenever the settings in force have changed.
        /// </summary>
        private void EnsureCache()
        {
            lock (_cacheLock)
            {
                SecurityXmlDoc document = GetUpdatedDocument();
                if (!ReferenceEquals(document, _cachedDocument))
                {
                    _permissionCache.RewriteCache();
                    _cachedDocument = document;
                }
            }
        }

        #endregion
    }
}
