using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using Seagull.Security;

namespace Seagull.Librarian.Core
{
    /// <summary>What a permission check found beside its yes/no answer.</summary>
    public class VaultSecurityExtraDetails
    {
        public List<SecurityPermission> allowed = new List<SecurityPermission>();
        public List<SecurityPermission> potential = new List<SecurityPermission>();
        public List<SecurityManager.FileSecurityQuery> fileQuery = new List<SecurityManager.FileSecurityQuery>();
    }

    public interface IVaultSecurityContext
    {
        bool HasPermissions(string path, FileSystemPermission permission);

        bool HasPermissions(string path, FileSystemPermission permission, SecurityPermission securityPermission,
            List<SecurityManager.FileSecurityQuery> fileQuery, List<SecurityPermission> permissionList,
            VaultSecurityExtraDetails extra, bool showUI);
    }

    /// <summary>
    /// Permission checks against the suite's security settings (application permissions) and the library
    /// items' access rules (SDDL, inherited from the parents). A path with no rules on it or its parents is open.
    /// </summary>
    public abstract class VaultSecurityNormalized : IVaultSecurityContext
    {
        public bool HasPermissions(string path, FileSystemPermission permission)
        {
            return HasPermissions(path, permission, SecurityPermission.None, null, null, null, false);
        }

        public bool HasPermissions(string path, FileSystemPermission permission, SecurityPermission securityPermission,
            List<SecurityManager.FileSecurityQuery> fileQuery, List<SecurityPermission> permissionList,
            VaultSecurityExtraDetails extra, bool showUI)
        {
            bool result = true;
            if (securityPermission != SecurityPermission.None)
            {
                result &= HasApplicationPermission(securityPermission, showUI && !SuppressSecurityUI.Active);
            }

            if (fileQuery == null && path != null)
            {
                fileQuery = new List<SecurityManager.FileSecurityQuery> { new SecurityManager.FileSecurityQuery(path, (uint)ToFlags(permission)) };
            }
            if (fileQuery != null)
            {
                foreach (var query in fileQuery)
                {
                    query.allowed = AllowedRights(query.path) & query.requested;
                    result &= query.allowed == query.requested;
                }
            }

            if (permissionList != null && extra != null)
            {
                foreach (var p in permissionList)
                {
                    if (HasApplicationPermission(p, false))
                        extra.allowed.Add(p);
                    else if (SecurityManager.Instance.HasPotentialPermission(p))
                        extra.potential.Add(p);
                }
            }
            if (extra != null && fileQuery != null)
            {
                extra.fileQuery = fileQuery;
            }
            return result;
        }

        protected abstract bool HasApplicationPermission(SecurityPermission permission, bool showUI);

        private static FileSecurityFlags ToFlags(FileSystemPermission permission)
        {
            switch (permission)
            {
                case FileSystemPermission.ListDirectory: return FileSecurityFlags.ListDirectory;
                case FileSystemPermission.Read: return FileSecurityFlags.Read;
                case FileSystemPermission.Write: return FileSecurityFlags.Write;
                case FileSystemPermission.CreateChildren: return FileSecurityFlags.CreateChildren;
                case FileSystemPermission.ViewDeletedRevisions: return FileSecurityFlags.ViewDeletedRevisions;
                default: return FileSecurityFlags.None;
            }
        }

        /// <summary>The rights the current user's access rules on the path (and its parents) grant.</summary>
        private static uint AllowedRights(string path)
        {
            string sddl = Vault.GetInheritedPermissions(path);
            if (string.IsNullOrEmpty(sddl) || sddl == "D:")
                return uint.MaxValue;

            var identity = WindowsIdentity.GetCurrent();
            var sids = new List<SecurityIdentifier> { new SecurityIdentifier(WellKnownSidType.WorldSid, null) };
            if (identity.User != null)
                sids.Add(identity.User);
            if (identity.Groups != null)
                foreach (var group in identity.Groups)
                    sids.Add((SecurityIdentifier)group.Translate(typeof(SecurityIdentifier)));

            uint allowed = 0, denied = 0;
            foreach (GenericAce ace in new RawSecurityDescriptor(sddl).DiscretionaryAcl)
            {
                var common = ace as CommonAce;
                if (common == null || !sids.Contains(common.SecurityIdentifier))
                    continue;
                if (common.AceQualifier == AceQualifier.AccessAllowed)
                    allowed |= (uint)common.AccessMask;
                else if (common.AceQualifier == AceQualifier.AccessDenied)
                    denied |= (uint)common.AccessMask;
            }
            return allowed & ~denied;
        }
    }

    /// <summary>Checks that may prompt for an override, answers kept by the security manager's cache.</summary>
    public class VaultSecurityContext : VaultSecurityNormalized
    {
        public static readonly VaultSecurityContext Instance = new VaultSecurityContext();

        protected override bool HasApplicationPermission(SecurityPermission permission, bool showUI)
        {
            bool overridden;
            return showUI ? SecurityManager.Instance.HasPermission(permission, IntPtr.Zero, true, out overridden)
                : SecurityManager.Instance.HasPermission(permission);
        }
    }

    /// <summary>Checks with no override prompt.</summary>
    public class VaultSecurityNoOverride : VaultSecurityNormalized
    {
        public static readonly VaultSecurityNoOverride Instance = new VaultSecurityNoOverride();

        protected override bool HasApplicationPermission(SecurityPermission permission, bool showUI)
        {
            return SecurityManager.Instance.HasPermission(permission);
        }
    }
}
