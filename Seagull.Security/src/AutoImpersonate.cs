namespace Seagull.Security
{
    /// <summary>
    /// Allows one to automatically perform impersonation within a using block.
    /// </summary>
    public class AutoImpersonate : CLRImpersonate
    {
        /// <summary>
        /// Impersonates the local machine with the specified user and password.
        /// </summary>
        /// <param name="name">User name.</param>
        /// <param name="password">Password.</param>
        public AutoImpersonate(string name, string password)
            : base(name, password, ".") { }

        /// <summary>
        /// Impersonates the network with the specified user, password, and domain.
        /// </summary>
        /// <param name="name">User name.</param>
        /// <param name="password">Password.</param>
        /// <param name="domain">Domain.</param>
        public AutoImpersonate(string name, string password, string domain)
            : base(name, password, domain) { }

    }
}
