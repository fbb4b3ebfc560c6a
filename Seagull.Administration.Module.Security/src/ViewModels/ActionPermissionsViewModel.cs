/*
 * Wraps an ApplicationActionElement so its permission bitmask can be edited as one selectable item
 * per permission. The constructor builds one ActionPermissionViewModel per permission the
 * SecurityManager lists for the element's application, pre-selecting each item whose bit is set in
 * Actions. When an item's IsSelected changes, the whole mask is rebuilt from the selected items
 * and written back to the element. The dictionary's IsChanged is folded into this view model's
 * IsChanged, and AcceptChanges clears both.
 */
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Seagull.Framework.Utility;
using Seagull.Security;
using Seagull.Wpf.Mvvm;

namespace Seagull.Administration.Module.Security.ViewModels
{
    public class ActionPermissionsViewModel : PropertyChangedBaseWithChangeTracking
    {
        private readonly ApplicationActionElement _actionElement;
        private ObservableDictionaryWithItemAndChangeTracking<SecurityPermission, ActionPermissionViewModel> _permissions;

        public ActionPermissionsViewModel(ApplicationActionElement actionElement)
        {
            // Tracking stays suspended while the items are built, so loading existing state does
            // not mark the view model as changed.
            ChangeTrackingSuspended = true;

            Permissions = new ObservableDictionaryWithItemAndChangeTracking<SecurityPermission, ActionPermissionViewModel>();

            // This must be set before InitPermissions, because Application and Actions read
            // through _actionElement.
            _actionElement = actionElement;

            InitPermissions();

            NotifyOfPropertyChange(() => Application);
            NotifyOfPropertyChange(() => ApplicationName);
            NotifyOfPropertyChange(() => Actions);

            // Handlers are attached only after the initial items are added, so building the list
            // does not trigger a rebuild of Actions.
            Permissions.ItemChanged += Permissions_ItemChanged;
            Permissions.PropertyChanged += Permissions_PropertyChanged;

            ChangeTrackingSuspended = false;
        }

        private void Permissions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != PropertyUtility.GetPropertyName(() => Permissions.IsChanged)) return;

            if (ChangeTrackingSuspended) return;

            // The OR only ever raises IsChanged to true; it is cleared by AcceptChanges, not by
            // the dictionary returning to false.
            IsChanged |= Permissions.IsChanged;
        }

        ~ActionPermissionsViewModel()
        {
            Permissions.ItemChanged -= Permissions_ItemChanged;
            Permissions.PropertyChanged -= Permissions_PropertyChanged;
        }

        private void Permissions_ItemChanged(object sender, PropertyChangedExEventArgs e)
        {
            var permissionVm = e.ChangedInstance as ActionPermissionViewModel;
            if (permissionVm != null && e.PropertyName == PropertyUtility.GetPropertyName(() => permissionVm.IsSelected))
            {
                // The mask is recomputed from every selected item rather than toggling the one
                // changed bit.
                Actions = GetAllowedPermissionBits();
            }
        }

        public override void AcceptChanges()
        {
            if (Permissions != null)
            {
                // Child changes are accepted before the base call, so both levels end up
                // unchanged.
                Permissions.AcceptChanges();
            }
            base.AcceptChanges();
        }

        private void InitPermissions()
        {
            foreach (var permission in SecurityManager.GetAllPermissionsForApplication(Application, true, true))
            {
                // Example: if Actions is 6 and the permission's bit is 4, then 6 & 4 = 4, so the
                // item starts selected; with a bit of 1, 6 & 1 = 0, so it starts unselected.
                var selected = GetPermissionValues(permission, Actions);
                Permissions.Add(permission, new ActionPermissionViewModel(Application, permission, selected));
            }
        }

        private bool GetPermissionValues(SecurityPermission permission, uint allowed)
        {
            uint permissionBit = SecurityManager.GetPermissionBit(permission);
            // Every bit of the permission's mask must be present in allowed, not just any one of
            // them.
            return (allowed & permissionBit) == permissionBit;
        }

        private uint GetAllowedPermissionBits()
        {
            // Starts from 0 and ORs in the bit of each selected item. With no selection the result
            // is 0; selected bits 1 and 4 give 5.
            return Permissions.Values.Where(permission => permission.IsSelected).Aggregate<ActionPermissionViewModel, uint>(0, (current, permission) => current | SecurityManager.GetPermissionBit(permission.PermissionType));
        }

        public SecurityApplication Application
        {
            get { return _actionElement.Application; }
            set
            {
                if (value != _actionElement.Application)
                {
                    _actionElement.Application = value;
                    NotifyOfPropertyChange(() => Application);
                    NotifyOfPropertyChange(() => ApplicationName);
                }
            }
        }

        public string ApplicationName
        {
            get
            {
                // With no element there is no application to name, so an empty string is returned.
                if (_actionElement == null) return string.Empty;
                return SecurityManager.SecurityApplicationText(Application);
            }
        }

        /// <summary>
        ///     Gets or sets the permission.
        /// </summary>
        /// <value>The permissions.</value>
        public ObservableDictionaryWithItemAndChangeTracking<SecurityPermission, ActionPermissionViewModel> Permissions
        {
            get { return _permissions; }
            private set
            {
                if (!ReferenceEquals(value, _permissions))
                {
                    _permissions = value;
                    NotifyOfPropertyChange(() => Permissions);
                }
            }
        }

        public uint Actions
        {
            get { return _actionElement.Actions; }
            private set
            {
                // An equal value is ignored, so rebuilding an unchanged mask raises no
                // notification.
                if (value == _actionElement.Actions) return;
                _actionElement.Actions = value;
                NotifyOfPropertyChange(() => Actions);
            }
        }

        public void SelectAll()
        {
            MarkAll(true);
        }

        public void DeselectAll()
        {
            MarkAll(false);
        }

        private void MarkAll(bool isSelected)
        {
            // Each item whose IsSelected change raises ItemChanged causes Actions to be rebuilt
            // from all items.
            foreach (var permission in Permissions.Values)
            {
                permission.IsSelected = isSelected;
            }
        }
    }
}
