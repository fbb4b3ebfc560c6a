namespace Seagull.Administration.Common.Messages
{
    #region Using Directives

    using Seagull.Security;

    #endregion

    /// <summary>
    ///     Message that indicates the current user's <see cref="SecurityPermission" />s have changed as the result of a
    ///     user-requested
    ///     security change. The UI should update any permission-based protection, as needed.
    /// </summary>
    public class CurrentUserPermissionsChangedMessage
    {
        #region Constructor

        /// <summary>
        /// The array is stored as given, so a receiver sees exactly the permissions the sender
        /// published.
        /// </summary>
        public CurrentUserPermissionsChangedMessage(SecurityPermission[] currentUserPermissions)
        {
            CurrentUserPermissions = currentUserPermissions;
        }

        #endregion

        #region Public Properties

        public SecurityPermission[] CurrentUserPermissions { get; private set; }
        
        #endregion
    }
}
