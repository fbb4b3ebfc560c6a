/*
 * Holds one permission row for an application: the application and its readable name, the
 * permission and its readable name, and a selected flag. The constructor fills every property and
 * takes both readable names from SecurityManager. Each setter raises a property change
 * notification only when the new value differs from the stored one, so assigning the same value
 * again stays silent. After construction, only PermissionType and IsSelected can be changed from
 * outside.
 */
using Seagull.Security;
using Seagull.Wpf.Mvvm;

namespace Seagull.Administration.Module.Security.ViewModels
{
    public class ActionPermissionViewModel : PropertyChangedBaseWithChangeTracking
    {
        private SecurityApplication _application;
        private string _applicationName;
        private SecurityPermission _permissionType;
        private string _permissionName;
        private bool _isSelected;

        public ActionPermissionViewModel( SecurityApplication applicaton, SecurityPermission permission, bool allowed )
        {
            // The initial assignments run between suspending and re-enabling change tracking,
            // which keeps them apart from edits made once the row exists.
            ChangeTrackingSuspended = true;

            Application = applicaton;
            ApplicationName = SecurityManager.SecurityApplicationText( Application );
            PermissionType = permission;
            // The lookup uses PermissionType as just assigned, so the permission must be set
            // before its name is read.
            PermissionName = SecurityManager.PermissionNames[PermissionType];
            IsSelected = allowed;

            ChangeTrackingSuspended = false;
        }

        public SecurityApplication Application
        {
            get { return _application; }
            private set { if( value != _application ) { _application = value; NotifyOfPropertyChange( () => Application ); } }
        }

        public string ApplicationName
        {
            get { return _applicationName; }
            private set { if( value != _applicationName ) { _applicationName = value; NotifyOfPropertyChange( () => ApplicationName ); } }
        }

        public SecurityPermission PermissionType
        {
            get { return _permissionType; }
            set { if( value != _permissionType ) { _permissionType = value; NotifyOfPropertyChange( () => PermissionType ); } }
        }

        public string PermissionName
        {
            get { return _permissionName; }
            private set { if( value != _permissionName ) { _permissionName = value; NotifyOfPropertyChange( () => PermissionName ); } }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { if( value != _isSelected ) { _isSelected = value; NotifyOfPropertyChange( () => IsSelected ); } }
        }
    }
}
