/*
 * Turns a UserRightElement into a bindable security principal and builds, for each application
 * right it holds, an ApplicationPermissionsViewModel kept in a dictionary keyed by application.
 * Name, Domain, SID, Caption and AccountType read and write straight through to the element, and
 * assigning Domain also recomputes Scope. Change state flows upward: IsChanged reports from the
 * dictionary and from its items set this object's IsChanged, and AcceptChanges passes down to the
 * dictionary before the base class runs. AllPermissions flattens every application's permissions
 * into one freshly sorted list that the bulk commands walk, while the per-application commands go
 * to a single dictionary entry. Equality and hashing rest on SID alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Caliburn.Micro;
using Seagull.Framework.Utility;
using Seagull.Security;
using Seagull.Wpf.Mvvm;
using Properties = Seagull.Administration.Module.Security.Properties;

namespace Seagull.Administration.Module.Security.ViewModels
{
    public class SecurityPrincipalViewModel : PropertyChangedBaseWithChangeTracking, IEquatable<SecurityPrincipalViewModel>
    {
        private UserRightElement _userRightElement;
        private SecurityPrincipalScope _scope;
        private bool _showPermissionValues;
        private ObservableDictionaryWithItemAndChangeTracking<SecurityApplication, ApplicationPermissionsViewModel> _applications;

        /// <summary>
        /// A blank principal made this way has ShowPermissionValues off, while every constructor
        /// that takes an account or a UserRightElement turns it on.
        /// </summary>
        public SecurityPrincipalViewModel() { Initialize(new UserRightElement(), false); }

        public SecurityPrincipalViewModel(UserRightElement userRight) { Initialize(userRight, true); }

        public SecurityPrincipalViewModel(UserAccount userAccount)
            : this(new UserRightElement(userAccount.Name, userAccount.Domain, userAccount.Caption, userAccount.SID, userAccount.AccountType)) { }

        /// <summary>
        /// The principal's name comes from the account view model's DisplayName, which that class
        /// fills with the account name.
        /// </summary>
        public SecurityPrincipalViewModel( UserAccountViewModel userAccount )
            : this( new UserRightElement( userAccount.DisplayName, userAccount.Domain, userAccount.Caption, userAccount.SID, userAccount.AccountType ) ) { }

        private void Initialize(UserRightElement userRight, bool showPermissions)
        {
            ChangeTrackingSuspended = true;

            // ApplicationPermissionViewModel reads the principal's ShowPermissionValues in its
            // setters, so the flag is assigned before any application view model is built from
            // this principal.
            ShowPermissionValues = showPermissions;
            Applications = new ObservableDictionaryWithItemAndChangeTracking<SecurityApplication, ApplicationPermissionsViewModel>();
            _userRightElement = userRight;

            if( _userRightElement != null )
            {
                // These properties read from the element rather than from backing fields, so they
                // are announced explicitly once the element is in place.
                NotifyOfPropertyChange( () => Name );
                NotifyOfPropertyChange( () => Domain );
                NotifyOfPropertyChange( () => Caption );
                NotifyOfPropertyChange( () => AccountType );
                NotifyOfPropertyChange( () => SID );
                UpdateScope();
            }

            InitApplications();

            // The handlers are attached only after the dictionary is filled, so filling it never
            // reaches them.
            Applications.ItemChanged += Applications_ItemChanged;
            Applications.PropertyChanged += Applications_PropertyChanged;

            ChangeTrackingSuspended = false;
        }

        private void Applications_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // IsChanged reports from the dictionary are ignored while change tracking is
            // suspended.
            if( ( e.PropertyName == PropertyUtility.GetPropertyName( () => Applications.IsChanged ) ) &&
                ( !ChangeTrackingSuspended ) )
            {
                // The value is combined with OR, so nothing in this class lowers IsChanged again.
                IsChanged = IsChanged || Applications.IsChanged;
            }
        }

        ~SecurityPrincipalViewModel()
        {
            Applications.ItemChanged -= Applications_ItemChanged;
            Applications.PropertyChanged -= Applications_PropertyChanged;
        }

        public override void AcceptChanges()
        {
            if (Applications != null)
            {
                // The application permissions accept their changes first, and this object's own
                // state follows in the base call.
                Applications.AcceptChanges();
            }

            base.AcceptChanges();
        }


        private void Applications_ItemChanged(object sender, PropertyChangedExEventArgs e)
        {
            var permissions = e.ChangedInstance as ApplicationPermissionsViewModel;

            if (permissions != null)
            {
                if (e.PropertyName == PropertyUtility.GetPropertyName(() => permissions.IsChanged))
                {
                    IsChanged = IsChanged || permissions.IsChanged;
                }

                // An item reporting a change to Allowed refreshes AllPermissions, because that
                // list is rebuilt from the items on every read.
                if (e.PropertyName == PropertyUtility.GetPropertyName(() => permissions.Allowed) ||
                    e.PropertyName == PropertyUtility.GetPropertyName(() => permissions.Allowed))
                {
                    NotifyOfPropertyChange(() => AllPermissions);
                }
            }
        }

        private void InitApplications()
        {
            foreach (ApplicationRightElement applicationRight in _userRightElement.Application.Values)
            {
                // Each entry is keyed by the right's Application value and receives this principal
                // as its owner.
                Applications.Add(applicationRight.Application, new ApplicationPermissionsViewModel(this, applicationRight));
            }
        }

        public string Name
        {
            get { return _userRightElement.Name; }
            set
            {
                if (value != _userRightElement.Name)
                {
                    _userRightElement.Name = value;
                    NotifyOfPropertyChange(() => Name);
                    // DisplayName is built from Name and Caption, so it is announced with either
                    // of them.
                    NotifyOfPropertyChange(() => DisplayName);
                }
            }
        }

        public string Domain
        {
            // A null domain reads as an empty string, but the setter compares against the stored
            // value, so assigning an empty string over a null domain still counts as a change.
            get { return _userRightElement.Domain ?? string.Empty; }
            set
            {
                if (value != _userRightElement.Domain)
                {
                    _userRightElement.Domain = value;
                    UpdateScope();
                    NotifyOfPropertyChange(() => Domain);
                }
            }
        }

        /// <summary>
        /// Scope is set when the principal is initialized and whenever Domain is assigned through
        /// its setter.
        /// </summary>
        public SecurityPrincipalScope Scope
        {
            get { return _scope; }
            set
            {
                _scope = value;
                NotifyOfPropertyChange( () => Scope );
            }
        }

        private void UpdateScope()
        {
            // A null or blank domain gives Local, a domain equal to this machine's name in any
            // letter case also gives Local, and any other value gives Domain; no other scope is
            // chosen here, so User scope can only come through the Scope setter.
            if( string.IsNullOrWhiteSpace( Domain ) || Domain.EqualInvariantCultureIgnoreCase( Environment.MachineName ) )
            {
                Scope = SecurityPrincipalScope.Local;
            }
            else
            {
                Scope = SecurityPrincipalScope.Domain;
            }
        }

        public string SID
        {
            get { return _userRightElement.SID; }
            set
            {
                if (value != _userRightElement.SID)
                {
                    _userRightElement.SID = value;
                    NotifyOfPropertyChange(() => SID);
                }
            }
        }

        public string Caption
        {
            get { return _userRightElement.Caption; }
            set
            {
                if (value != _userRightElement.Caption)
                {
                    _userRightElement.Caption = value;
                    NotifyOfPropertyChange(() => Caption);
                    NotifyOfPropertyChange(() => DisplayName);
                }
            }
        }

        public AccountType AccountType
        {
            get { return _userRightElement.AccountType; }
            set
            {
                if (value != _userRightElement.AccountType)
                {
                    _userRightElement.AccountType = value;
                    NotifyOfPropertyChange(() => AccountType);
                }
            }
        }

        public string DisplayName
        {
            get
            {
                if ( string.IsNullOrWhiteSpace( Caption ) )
                {
                    return Name;
                }

                // The format receives Name, the opening parenthesis resource, Caption and the
                // closing parenthesis resource as arguments 0 to 3; a blank Caption skips the
                // format and yields Name alone.
                return string.Format( Seagull.Administration.Module.Security.Properties.Resources.SecurityPrincipalViewModel_DisplayName_Format, Name, Seagull.Administration.Module.Security.Properties.Resources.OpenParen, Caption, Seagull.Administration.Module.Security.Properties.Resources.CloseParen );
            }
        }

        public bool ShowPermissionValues
        {
            get
            {
                return _showPermissionValues;
            }
            private set
            {
                _showPermissionValues = value;
                NotifyOfPropertyChange( () => ShowPermissionValues );
            }
        }



        public ObservableDictionaryWithItemAndChangeTracking<SecurityApplication, ApplicationPermissionsViewModel> Applications
        {
            get { return _applications; }
            private set { if( value != _applications ) { _applications = value;  NotifyOfPropertyChange( () => Applications ); } }
        }

        public List<ApplicationPermissionViewModel> AllPermissions
        {
            get
            {
                // A new list is built on every read. Within one application, permissions whose
                // enum name ends in _Run come first, then those ending in _Administer, then all
                // others, each group ordered by PermissionName. So an Administer permission
                // follows a Run permission even when its readable name sorts first.
                return Applications.Values
                    .SelectMany(perms => perms.Permissions.Values)
                    .OrderBy(p => p.ApplicationName)
                    .ThenBy(p => GetSortGroup(p.PermissionType))
                    .ThenBy(p => p.PermissionName)
                    .ToList();
            }
        }

        enum SortGroup
        {
            Run,
            Administer,
            Other
        }


        private SortGroup GetSortGroup(SecurityPermission permission)
        {
            // A value with no enum name yields an empty string and lands in Other; the Administer
            // suffix is tested before Run, and both comparisons ignore case.
            string permissionName = Enum.GetName(typeof(SecurityPermission), permission) ?? string.Empty;
            if (permissionName.EndsWith("_Administer", StringComparison.InvariantCultureIgnoreCase))
            {
                return SortGroup.Administer;
            }

            if (permissionName.EndsWith("_Run", StringComparison.InvariantCultureIgnoreCase))
            {
                return SortGroup.Run;
            }

            return SortGroup.Other;
        }



        public void AllowAll()
        {
            // Iterating a snapshot list means cascades between related permissions do not alter
            // the collection being walked.
            foreach( ApplicationPermissionViewModel perm in AllPermissions )
            {
                perm.Allowed = true;
            }
        }

        public void DenyAll()
        {
            foreach( ApplicationPermissionViewModel perm in AllPermissions )
            {
                // Each deny also cascades to that permission's related permissions through its own
                // setter.
                perm.Denied = true;
            }
        }

        public void DeselectAll()
        {
            foreach( ApplicationPermissionViewModel perm in AllPermissions )
            {
                // This uses the same order as ApplicationPermissionViewModel.Deselect, so related
                // permissions that are still allowed are cleared too.
                perm.Allowed = false;
                perm.Denied = false;
            }
        }

        public void ResetToDefaults()
        {
            foreach(ApplicationPermissionViewModel perm in AllPermissions)
            {
                perm.ResetToDefault();
            }
        }

        public void AllowAllForApplication( SecurityApplication application )
        {
            // Each per-application command goes to the view model stored under that application
            // key.
            Applications[application].AllowAll();
        }

        public void DenyAllForApplication( SecurityApplication application )
        {
            Applications[application].DenyAll();
        }

        public void DeselectAllForApplication( SecurityApplication application )
        {
            Applications[application].DeselectAll();
        }

        public void ResetToDefaultsForApplication( SecurityApplication application )
        {
            Applications[application].ResetToDefaults();
        }

        public bool Equals( SecurityPrincipalViewModel other )
        {
            // A null argument gives false, the same instance gives true, and otherwise two
            // principals match when their SID strings are equal.
            return ( !ReferenceEquals( other, null ) ) && ( ( ReferenceEquals( this, other ) ) || ( SID == other.SID ) );
        }


        public override bool Equals( object obj )
        {
            return Equals( obj as SecurityPrincipalViewModel );
        }

        public override int GetHashCode()
        {
            // Hashing on SID agrees with Equals, so principals with the same SID land in the same
            // hash bucket.
            return SID.GetHashCode();
        }

        public static bool operator ==( SecurityPrincipalViewModel principal1, SecurityPrincipalViewModel principal2 )
        {
            // Two nulls are equal through ReferenceEquals, and a null left operand with a non-null
            // right operand gives false without calling Equals.
            return ( ReferenceEquals( principal1, principal2 ) ) || ( ( !ReferenceEquals( principal1, null ) ) && ( principal1.Equals( principal2 ) ) );
        }

        public static bool operator !=( SecurityPrincipalViewModel principal1, SecurityPrincipalViewModel principal2 )
        {
            return !( principal1 == principal2 );
        }

    }
}
