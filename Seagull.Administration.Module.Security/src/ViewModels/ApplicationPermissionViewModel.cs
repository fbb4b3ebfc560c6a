/*
 * Models one permission of one application for a security principal, with separate allow and deny
 * flags plus the default values for both. Every read and write of those flags depends on the
 * owning principal's ShowPermissionValues. While it is off, or there is no principal, Allowed
 * reads false, Denied reads true and both setters do nothing. Setting either flag true clears the
 * other, and every real change is pushed to RelatedPermissions. In the other direction, a related
 * permission becoming allowed pulls this one to allowed. EffectiveAllowed asks SecurityManager for
 * the principal's actual permission rather than reading these flags.
 */
using Seagull.Framework.Utility;
using Seagull.Security;
using Seagull.Wpf.Mvvm;

namespace Seagull.Administration.Module.Security.ViewModels
{
    public class ApplicationPermissionViewModel : PropertyChangedBaseWithChangeTracking
    {
        private SecurityPrincipalViewModel _securityPrincipal;
        private ObservableCollectionWithItemAndChangeTracking<ApplicationPermissionViewModel> _relatedPermissions;

        private SecurityApplication _application;
        private string _applicationName;
        private SecurityPermission _permissionType;
        private string _permissionName;
        private bool _allowed;
        private bool _denied;

        public ApplicationPermissionViewModel(SecurityPrincipalViewModel securityPrincipal, SecurityApplication applicaton,
            SecurityPermission permission, bool allowed, bool denied, bool defaultAllowed, bool defaultDenied)
        {
            ChangeTrackingSuspended = true;

            // The principal is stored before the Allowed and Denied assignments below because both
            // setters consult it through ShowPermissionValues; if it is null or its flag is off,
            // the passed values are dropped and both backing fields stay false.
            _securityPrincipal = securityPrincipal;
            RelatedPermissions = new ObservableCollectionWithItemAndChangeTracking<ApplicationPermissionViewModel>();
            RelatedPermissions.ItemChanged += RelatedPermissions_ItemChanged;

            Application = applicaton;
            ApplicationName = SecurityManager.SecurityApplicationText(Application);
            PermissionType = permission;
            PermissionName = SecurityManager.PermissionNames[PermissionType];

            Allowed = allowed;
            Denied = denied;
            DefaultAllowed = defaultAllowed;
            DefaultDenied = defaultDenied;

            ChangeTrackingSuspended = false;
        }

        private void RelatedPermissions_ItemChanged( object sender, PropertyChangedExEventArgs e )
        {
            var perm = e.ChangedInstance as ApplicationPermissionViewModel;
            if( ( perm != null ) && ( e.PropertyName == PropertyUtility.GetPropertyName( () => Allowed ) ) )
            {
                // Only a change to true matters here: a related permission turning allowed makes
                // this one allowed, while a related one being cleared leaves this one untouched.
                if( perm.Allowed )
                {
                    Allowed = true;
                }
            }
        }

        private bool ShowPermissionValues
        {
            get
            {
                // The members below touch the principal only after this check passes, so a null
                // principal simply hides the values.
                return _securityPrincipal != null && _securityPrincipal.ShowPermissionValues;
            }
        }

        public ObservableCollectionWithItemAndChangeTracking<ApplicationPermissionViewModel> RelatedPermissions
        {
            get { return _relatedPermissions; }
            private set { _relatedPermissions = value; NotifyOfPropertyChange( () => RelatedPermissions ); }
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

        public bool Allowed
        {
            // While values are hidden this reads false even if the field holds true.
            get { return ShowPermissionValues && _allowed; }
            set
            {
                if ( ShowPermissionValues && ( value != _allowed ) )
                {
                    // The field is assigned before Denied is cleared, so the nested Denied setter
                    // runs UpdateRelatedPermissions while Allowed already reads true and does not
                    // clear the related allows.
                    _allowed = value;
                    if( _allowed )
                    {
                        Denied = false;
                    }
                    UpdateRelatedPermissions();
                    NotifyOfPropertyChange(() => Allowed);
                    NotifyOfPropertyChange(() => EffectiveAllowed);
                }
            }
        }

        public bool Denied
        {
            // Hidden values read as denied, the opposite of what Allowed reports in the same
            // state.
            get { return ( !ShowPermissionValues ) || _denied; }
            set
            {
                if( ShowPermissionValues && ( value != _denied ) )
                {
                    _denied = value;
                    if( _denied )
                    {
                        Allowed = false;
                    }
                    UpdateRelatedPermissions();
                    NotifyOfPropertyChange( () => Denied );
                    NotifyOfPropertyChange( () => EffectiveAllowed );
                }
            }
        }

        public bool DefaultAllowed { get; private set; }

        public bool DefaultDenied { get; private set; }

        private void UpdateRelatedPermissions()
        {
            if( ShowPermissionValues )
            {
                foreach( ApplicationPermissionViewModel related in RelatedPermissions )
                {
                    // A deny cascades to each related permission, whose own Denied setter then
                    // clears its Allowed and carries on to its own related list.
                    if( Denied )
                    {
                        related.Denied = true;
                    }

                    /*If this is being set to NOT selected, automatically
                      unselect the related permissions.*/
                    if( !Allowed && !Denied && related.Allowed )
                    {
                        related.Allowed = false;
                        related.Denied = false;
                    }
                }
            }
        }

        public bool EffectiveAllowed
        {
            get
            {
                var allowed = false;

                if( ShowPermissionValues )
                {
                    // User principals are looked up by SID, and other scopes by name; the flag
                    // tells SecurityManager whether the principal is a domain one.
                    var name = _securityPrincipal.Scope == SecurityPrincipalScope.User ? _securityPrincipal.SID : _securityPrincipal.Name;
                    allowed = SecurityManager.Instance.UserHasPermission( name, _securityPrincipal.Scope == SecurityPrincipalScope.Domain, PermissionType );
                }

                return allowed;
            }
        }

        public void ResetToDefault()
        {
            // Allowed is applied before Denied, so when both defaults are true the deny wins,
            // because setting Denied true clears Allowed again.
            Allowed = DefaultAllowed;
            Denied = DefaultDenied;
        }

        public void Deselect()
        {
            // This ends with both flags false, and the update that runs on that change also clears
            // any related permission that is still allowed.
            Allowed = false;
            Denied = false;
        }
    }
}
