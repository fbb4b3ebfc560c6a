/*
 * Wraps one application's allow and deny bit masks as a dictionary of per-permission items, one
 * for each permission the SecurityManager lists for that application. The constructor builds the
 * items from the stored masks and the application defaults, then subscribes to item changes.
 * Whenever any item's Allowed or Denied flag changes, the whole mask is rebuilt from all items and
 * written back into the shared ApplicationRightElement. Change tracking is suspended during
 * construction, and the dirty flag is raised when the dictionary reports changes. AcceptChanges
 * clears the children's state before its own.
 */
using System;
using System.ComponentModel;
using Caliburn.Micro;
using Seagull.Framework.Utility;
using Seagull.Security;
using Seagull.Wpf.Mvvm;

namespace Seagull.Administration.Module.Security.ViewModels
{
    // Permission types for one application, e.g., File Manager, Report Designer, etc.
    // There is an instance of this class for each application.
    public class ApplicationPermissionsViewModel : PropertyChangedBaseWithChangeTracking
    {
        /// <summary>
        /// The element that Application, Allowed and Denied read and write; the masks live here,
        /// not in fields of this class.
        /// </summary>
        private readonly ApplicationRightElement _applicationRights;
        private readonly SecurityPrincipalViewModel _securityPrincipal;
        private ObservableDictionaryWithItemAndChangeTracking<SecurityPermission, ApplicationPermissionViewModel> _permissions;

        public ApplicationPermissionsViewModel(SecurityPrincipalViewModel securityPrincipal, ApplicationRightElement applicationRights)
        {
            // Suspended so that building the items does not count as an edit; it is lifted only at
            // the end of the constructor.
            ChangeTrackingSuspended = true;
            _securityPrincipal = securityPrincipal;
            Permissions = new ObservableDictionaryWithItemAndChangeTracking<SecurityPermission, ApplicationPermissionViewModel>();
            // Must be assigned before InitPermissions, which reads Application, Allowed and Denied
            // through this element.
            _applicationRights = applicationRights;
            InitPermissions();
            NotifyOfPropertyChange(() => Application);
            NotifyOfPropertyChange(() => ApplicationName);
            NotifyOfPropertyChange(() => this.Allowed);
            NotifyOfPropertyChange(() => this.Denied);
            // Subscribed only after the items exist, so adding them does not trigger any mask
            // recomputation.
            this.Permissions.ItemChanged += Permissions_ItemChanged;
            this.Permissions.PropertyChanged += Permissions_PropertyChanged;
            ChangeTrackingSuspended = false;
        }

        private void Permissions_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if (e.PropertyName == PropertyUtility.GetPropertyName( () => Permissions.IsChanged ) &&
                !ChangeTrackingSuspended)
            {
                // Only ever raises IsChanged here; clearing it is left to AcceptChanges.
                this.IsChanged |= Permissions.IsChanged;
            }
        }

        ~ApplicationPermissionsViewModel()
        {
            this.Permissions.ItemChanged -= Permissions_ItemChanged;
            this.Permissions.PropertyChanged -= Permissions_PropertyChanged;
        }

        private void Permissions_ItemChanged(object sender, PropertyChangedExEventArgs e)
        {
            // Events from objects other than permission items are ignored.
            ApplicationPermissionViewModel permissionVm = e.ChangedInstance as ApplicationPermissionViewModel;

            if (permissionVm != null)
            {
                if (e.PropertyName == PropertyUtility.GetPropertyName(() => permissionVm.Allowed))
                {
                    // Rebuilds the whole mask rather than toggling one bit; the setter writes it
                    // to the element and notifies only if the value differs.
                    Allowed = GetAllowedPermissionBits();
                }

                if (e.PropertyName == PropertyUtility.GetPropertyName(() => permissionVm.Denied))
                {
                    Denied = GetDeniedPermissionBits();
                }
            }
        }

        public override void AcceptChanges()
        {
            if (this.Permissions != null)
            {
                // Children are accepted first, so their cleared state is in place before this
                // object's own flag is reset.
                Permissions.AcceptChanges();
            }
            base.AcceptChanges();
        }

        #region Helpers
        private void InitPermissions()
        {
            foreach (var sp in SecurityManager.GetAllPermissionsForApplication(Application, true, true))
            {
                bool isAllowed, isDenied, defaultAllowed, defaultDenied;
                // Each item's starting state comes from the masks already stored in the element.
                GetPermissionValues(sp, this.Allowed, this.Denied, out isAllowed, out isDenied);
                GetDefaultPermissionValues(sp, out defaultAllowed, out defaultDenied);
                Permissions.Add(sp, new ApplicationPermissionViewModel(_securityPrincipal, Application, sp, isAllowed, isDenied, defaultAllowed, defaultDenied));
            }

            // Implied-permission links are built only when there is no principal or the principal
            // shows permission values.
            if (ShowPermissionValues())
            {
                foreach (var p in this.Permissions.Values)
                {
                    var implied = SecurityManager.ImpliedPermissions(p.PermissionType);
                    
                    if (implied != null)
                    {
                        // Each implied permission is looked up by key in this application's own
                        // dictionary.
                        foreach (var ip in implied)
                            p.RelatedPermissions.Add(Permissions[ip]);
                    }
                }
            }
            
        }
        private void GetPermissionValues(SecurityPermission permission, uint allowed, uint denied, out bool isAllowed, out bool isDenied)
        {
            isAllowed = false;
            isDenied = false;

            uint bit = SecurityManager.GetPermissionBit(permission);

            // A bit counts only when all of its set bits are present: with bit 0x4, allowed 0x6
            // gives isAllowed true and allowed 0x3 gives false.
            if ((allowed & bit) == bit)
                isAllowed = true;

            if ((denied & bit) == bit)
                isDenied = true;
            
        }

        private void GetDefaultPermissionValues(SecurityPermission permission, out bool isAllowed, out bool isDenied)
        {
            // The defaults supply only an allow mask; any overlap with the bit counts as allowed,
            // and a default is never denied.
            var allowed = SecurityManager.GetDefaultApplicationPermissions(Application);
            uint bit = SecurityManager.GetPermissionBit(permission);

            isAllowed = (allowed & bit) != 0;
            isDenied = false;
        }

        private uint GetAllowedPermissionBits()
        {
            // ORs together the bits of every allowed item; for example, items with bits 0x1 and
            // 0x4 allowed give 0x5, and no allowed items give 0.
            uint allowed = 0;

            foreach (var p in Permissions.Values)
            {
                if (p.Allowed)
                {
                    allowed |= SecurityManager.GetPermissionBit(p.PermissionType);
                }
            }

            return allowed;
        }

        private uint GetDeniedPermissionBits()
        {
            // Same as GetAllowedPermissionBits, but for the Denied flags.
            uint denied = 0;

            foreach (var p in Permissions.Values)
            {
                if (p.Denied)
                {
                    denied |= SecurityManager.GetPermissionBit(p.PermissionType);
                }
            }

            return denied;
        }

        private bool ShowPermissionValues()
        {
            // A null principal counts as showing values.
            return _securityPrincipal == null || _securityPrincipal.ShowPermissionValues;
        }

        #endregion

        public SecurityApplication Application
        {
            get
            {
                return _applicationRights.Application;
            }
            set
            {
                if (value != _applicationRights.Application)
                {
                    _applicationRights.Application = value;
                    NotifyOfPropertyChange(() => Application);
                    // ApplicationName is derived from Application, so both are notified.
                    NotifyOfPropertyChange(() => ApplicationName);
                }
            }
        }

        public String ApplicationName
        {
            get
            {
                // Guards a missing element; otherwise the display text comes from SecurityManager.
                if (_applicationRights == null)
                {
                    return String.Empty;
                }
                return SecurityManager.SecurityApplicationText(Application);
            }
        }

        public ObservableDictionaryWithItemAndChangeTracking<SecurityPermission, ApplicationPermissionViewModel> Permissions
        {
            get
            {
                return _permissions;
            }
            private set
            {
                if (value != _permissions)
                {
                    _permissions = value;
                    NotifyOfPropertyChange(() => Permissions);
                }
            }
        }

        public uint Allowed 
        {
            get 
            { 
                return _applicationRights.Allow; 
            }
            private set
            { 
                // The setter is private, so the mask changes only through item changes; it writes
                // straight into the element and notifies only on a real change.
                if (value != _applicationRights.Allow)
                {
                    _applicationRights.Allow = value;
                    NotifyOfPropertyChange(() => this.Allowed);
                }
            }
        }
        public uint Denied 
        {
            get 
            { 
                return _applicationRights.Deny; 
            }
            private set
            { 
                if (value != _applicationRights.Deny)
                {
                    _applicationRights.Deny = value;
                    NotifyOfPropertyChange(() => this.Denied);
                }
            }
        }

        public void AllowAll()
        {
            // Each item change raises ItemChanged, so the Allowed mask is recomputed once per
            // item.
            foreach (var item in Permissions.Values)
            {
                item.Allowed = true;
            }
        }
        public void DenyAll()
        {
            foreach (var item in Permissions.Values)
            {
                item.Denied = true;
            }
        }
        public void DeselectAll()
        {
            foreach (var item in Permissions.Values)
            {
                // The masks follow through ItemChanged for any Allowed or Denied change the items
                // report.
                item.Deselect();
            }
        }
        public void ResetToDefaults()
        {
            foreach (var item in Permissions.Values)
            {
                item.ResetToDefault();
            }
        }
    }
}
