/*
 * Makes a bindable copy of a UserAccount whose values are fixed after construction, because every
 * setter is private. The constructor copies name, domain, SID, caption and account type with
 * change tracking suspended. It then raises one notification with an empty property name, which
 * under INotifyPropertyChanged means that all properties changed.
 */
using Seagull.Security;
using Seagull.Wpf.Mvvm;

namespace Seagull.Administration.Module.Security.ViewModels
{
    public class UserAccountViewModel : PropertyChangedBaseWithChangeTracking
    {
        private string _name;
        private string _domain;
        private string _sid;
        private string _caption;
        private AccountType _accountType;

        private string _displayName;

        public UserAccountViewModel( UserAccount account )
        {
            ChangeTrackingSuspended = true;

            Name = account.Name;
            Domain = account.Domain;
            SID = account.SID;
            Caption = account.Caption;
            AccountType = account.AccountType;
            // DisplayName starts as the bare account name, not a caption-decorated form, and
            // SecurityPrincipalViewModel builds its principal name from it.
            DisplayName = account.Name;

            ChangeTrackingSuspended = false;
            NotifyOfPropertyChange( string.Empty );
        }

        public string Name
        {
            get { return _name; }
            private set { if( value != _name ) { _name = value; NotifyOfPropertyChange( () => Name ); } }
        }

        public string Domain
        {
            get { return _domain; }
            private set { if( value != _domain ) { _domain = value; NotifyOfPropertyChange( () => Domain ); } }
        }

        public string SID
        {
            get { return _sid; }
            private set { if( value != _sid ) { _sid = value;  NotifyOfPropertyChange( () => SID ); } }
        }

        public string Caption
        {
            get { return _caption; }
            private set { if( value != _caption ) { _caption = value; NotifyOfPropertyChange( () => Caption ); } }
        }

        public AccountType AccountType
        {
            get { return _accountType; }
            private set { if( value != _accountType ) { _accountType = value; NotifyOfPropertyChange( () => AccountType ); } }
        }

        public string DisplayName
        {
            get { return _displayName; }
            private set { if( value != _displayName ) { _displayName = value; NotifyOfPropertyChange( () => DisplayName ); } }
        }
    }
}
