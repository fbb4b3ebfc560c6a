namespace Seagull.Administration.Common.Models
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Linq;

    using Caliburn.Micro;

    using Seagull.Administration.Common.Messages;
    using Seagull.Security;

    #endregion

    /// <summary>
    ///     Deals with the state of security, as detailed by an instance of <see cref="SecurityXmlDoc" />, and resulting updates
    ///     to the UI.
    /// </summary>
    public class SecurityModel
        : PropertyChangedBase
    {
        #region Private Fields

        private SecurityXmlDoc     _securityXmlDoc;
        private List<SecurityPermission> _currentUserPermissions = new List<SecurityPermission>();
        private readonly IEventAggregator _eventAggregator;
        private EncryptionKeyElement _activeKey;

        #endregion

        #region Construction

        /// <summary>
        /// Load reads the security document at construction, so every member can assume
        /// _securityXmlDoc is set.
        /// </summary>
        public SecurityModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            Load();
        }

        #endregion

        #region Security

        public bool IsSecurityEnabled
        {
            get { return _securityXmlDoc.Security.SecurityEnabled; }
            set
            {
                if (value != _securityXmlDoc.Security.SecurityEnabled)
                {
                    _securityXmlDoc.Security.SecurityEnabled = value;
                    NotifyOfPropertyChange(() => IsSecurityEnabled);
                }
            }
        }
        
        #endregion

        #region User Permissions

        /// <summary>
        ///     Gets  the user rights known to the system.
        /// </summary>
        /// <value>The description of the user rights.</value>
        public Dictionary<string, UserRightElement> UserRights
        {
            get { return _securityXmlDoc.UserRights; }
        }

        #endregion

        #region Security Storage

        public string FileName
        {
            get { return _securityXmlDoc.SecurityStorage.FileName; }
            set
            {
                if (value != _securityXmlDoc.SecurityStorage.FileName)
                {
                    _securityXmlDoc.SecurityStorage.FileName = value;
                    NotifyOfPropertyChange(() => FileName);
                }
            }
        }

        public SecurityStorageElement.MethodOption StorageMethod
        {
            get { return _securityXmlDoc.SecurityStorage.Method; }
            set
            {
                SecurityStorageElement.MethodOption method = _securityXmlDoc.SecurityStorage.Method;
                if (value != method)
                {
                    _securityXmlDoc.SecurityStorage.Method = value;
                    NotifyOfPropertyChange(() => StorageMethod);
                }
            }
        }

        #endregion

        #region Other Permissions

        /// <summary>
        ///     Gets the logging rights associated with each application.
        /// </summary>
        /// <value>The description of the security application's logging rights.</value>
        public Dictionary<SecurityApplication, ApplicationActionElement> LoggingRights
        {
            get
            {
                // Builds a new dictionary on each read. Edits to the values alter the shared
                // elements, but adding or removing entries has no effect on the document.
                return _securityXmlDoc.Logging.ToDictionary(element => element.Key, element => (ApplicationActionElement) element.Value);
            }
        }
        /// <summary>
        /// Gets the digital signature rights associated with each application.
        /// </summary>
        /// <value>The description of the security application's digital signature rights.</value>
        public Dictionary<SecurityApplication, ApplicationActionElement> DigitalSignatureRights
        {
            get
            {
                return _securityXmlDoc.DigitalSignatures.ToDictionary(element => element.Key, element => (ApplicationActionElement) element.Value);
            }
        }
        #endregion

        #region Security Options

        public bool AllowLoginOverride
        {
            get { return _securityXmlDoc.SecurityOptions.AllowLoginOverride; }
            set
            {
                if (value != _securityXmlDoc.SecurityOptions.AllowLoginOverride)
                {
                    _securityXmlDoc.SecurityOptions.AllowLoginOverride = value;
                    NotifyOfPropertyChange(() => AllowLoginOverride);
                } 
            }
        }

        public SecurityStorageElement.ErrorHandlingOption ErrorHandlingMethod
        {
            get { return _securityXmlDoc.SecurityStorage.ErrorHandling; }
            set
            {
                SecurityStorageElement.ErrorHandlingOption errorHandling = _securityXmlDoc.SecurityStorage.ErrorHandling;
                if (value != errorHandling)
                {
                    _securityXmlDoc.SecurityStorage.ErrorHandling = value;
                    NotifyOfPropertyChange(() => ErrorHandlingMethod);
                }
            }
        }

        #endregion

        #region Encryption
        /// <summary>
        /// Gets or sets a value indicating whether to encrypt the document when saving.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if saving the document encrypts it; otherwise, <c>false</c>.
        /// </value>
        public bool EncryptDocuments
        {
            get { return _securityXmlDoc.EncryptWhenSaving; }
            set
            {
                if (value != _securityXmlDoc.EncryptWhenSaving)
                {
                    _securityXmlDoc.EncryptWhenSaving = value;
                    NotifyOfPropertyChange(() => EncryptDocuments);
                }
            }
        }

        /// <summary>
        ///     Gets the encryption keys.  Each EncryptionKeyElement object stored contains an encryption key used for
        ///     reading/writing secure BarTender documents.
        /// </summary>
        /// <value>The encryption keys.</value>
        public List<EncryptionKeyElement> EncryptionKeys
        {
            get { return _securityXmlDoc.EncryptionKeys; }
        }

        /// <summary>
        ///     Gets or sets the active encryption key from among the <see cref="EncryptionKeys" /> when writing secure documents.
        /// </summary>
        /// <value>The active key.</value>
        public EncryptionKeyElement ActiveKey
        {
            get { return _activeKey; }
            set
            {
                if (!ReferenceEquals(value, _activeKey))
                {
                    _activeKey = value;
                    NotifyOfPropertyChange(() => ActiveKey);
                }
            }
        }
        #endregion

        public IEnumerable<SecurityPermission> CurrentUserPermissions
        {
            get { return _currentUserPermissions; }
            set
            {
                // The null check comes first so that a null list is always replaced. A null value
                // throws inside SequenceEqual or the List constructor.
                if (_currentUserPermissions == null || !value.SequenceEqual(_currentUserPermissions))
                {
                    // Copies the sequence so that later changes to the caller's collection cannot
                    // alter the stored permissions.
                    _currentUserPermissions = new List<SecurityPermission>(value);
                    NotifyOfPropertyChange(() => CurrentUserPermissions);
                    // The message is published only when the sequence actually differs, so a Save
                    // that leaves permissions unchanged announces nothing.
                    _eventAggregator.Publish(new CurrentUserPermissionsChangedMessage(_currentUserPermissions.ToArray()));
                }
            }
        }
        
        /// <summary>
        ///     Saves the current state encapsulated by this <see cref="SecurityModel" /> object to the Security Storage method.
        /// </summary>
        public void Save()
        {
            // The IsActiveKey flags must be written onto the key elements before the document is
            // written, or the saved file would keep the old active key.
            PrepareActiveKey();
            SecurityManager.WriteUpdatedSecurityXmlDocument(_securityXmlDoc);
            // Permissions are re-read after the write so that the effect of the saved settings on
            // the current user is reflected and published.
            CurrentUserPermissions = SecurityManager.Instance.GetCurrentUserEffectivePermissions();
        }

        private void PrepareActiveKey()
        {
            // If the selected key is no longer in the list, the existing flags are left unchanged.
            if (ActiveKey != null && EncryptionKeys.Contains(ActiveKey))
            {
                foreach (EncryptionKeyElement key in EncryptionKeys)
                {
                    // A key is matched by name and creation date rather than by reference, so all
                    // keys equal to the active one on both fields are marked active.
                    key.IsActiveKey = key.EncryptionKeyName == ActiveKey.EncryptionKeyName && key.CreationDate == ActiveKey.CreationDate;
                }
            }
        }

        /// <summary>
        ///     Loads the state of the security from the BarTender security file and updates this model with that state.
        /// </summary>
        private void Load()
        {
            _securityXmlDoc = SecurityManager.GetSecurityXmlDocument();
            SecurityManager.RefreshDynamicPermissions(true);
            NotifyOfPropertyChange(() => IsSecurityEnabled);
            NotifyOfPropertyChange(() => UserRights);
            NotifyOfPropertyChange(() => AllowLoginOverride);
            NotifyOfPropertyChange(() => FileName);
            NotifyOfPropertyChange(() => StorageMethod);
            NotifyOfPropertyChange(() => ErrorHandlingMethod);
            // Set through the property so that a change notification is raised. It stays null when
            // no key is flagged active.
            ActiveKey = _securityXmlDoc.EncryptionKeys.Where(e => e.IsActiveKey).FirstOrDefault();
        }
    }
}
