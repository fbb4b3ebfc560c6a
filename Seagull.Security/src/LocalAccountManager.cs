using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;

namespace Seagull.Security
{
    /// <summary>
    /// This is a helper class for using WMI to retrieve information about local user accounts.
    /// </summary>
    public class LocalAccountManager
    {
        internal const string Win32_Account = "Win32_Account";
        internal const string Win32_Group = "Win32_Group";
        internal const string Win32_UserAccount = "Win32_UserAccount";
        private const string DomainCondition = "Domain='{0}'";
        private const string NameCondition = " AND Name='{0}'";
        private const string NamePatternCondition = " AND Name LIKE '{0}%'";

        /// <summary>
        /// Gets the local account for either a user or a group
        /// </summary>
        /// <param name="name">The name of the user or group</param>
        /// <returns>The local user account or null if there is no match</returns>
        internal static UserAccount GetLocalAccount(String name)
        {
            UserAccount account = null;

            // The query is restricted to accounts whose domain is this host, so only local
            // accounts match. Values are escaped before being put into the quoted WQL literals.
            string condition = string.Format(DomainCondition, EscapeWql(Dns.GetHostName()));
            // With no name, the query matches every local account. It then returns an account only
            // if exactly one exists.
            if (!string.IsNullOrEmpty(name))
            {
                condition += string.Format(NameCondition, EscapeWql(name));
            }
            SelectQuery query = new SelectQuery(Win32_Account, condition);

            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
                ManagementObjectCollection mObjectCollection = searcher.Get();
                // An account is returned only when exactly one object matches. Zero or several
                // matches give null.
                if (mObjectCollection.Count == 1)
                {
                    foreach (ManagementObject mObject in mObjectCollection)
                    {
                        // CreateUserAccount throws for classes other than group or user. That
                        // exception is caught below and the method returns null.
                        account = CreateUserAccount(mObject);
                    }
                }
            }
            catch (Exception)
            {
                // We failed to retrieve the account information from the system.
            }
            return account;
        }

        /// <summary>
        /// Find local accounts matching the pattern
        /// </summary>
        /// <param name="name">A pattern to match, null means return all users and groups</param>
        /// <returns>A list of discovered users and groups</returns>
        public static List<UserAccount> Find(string name)
        {
            List<UserAccount> users = new List<UserAccount>();

            // The results are concatenated without removing duplicates. Built-in accounts come
            // first, then groups, then users.
            users.AddRange(BuiltInAccountManager.Find(name));
            users.AddRange(Find(name, Win32_Group));
            users.AddRange(Find(name, Win32_UserAccount));
            
            return users;
        }

        /// <summary>
        /// Does a prefix match on Name within the machine's domain. On a query failure it returns
        /// whatever was collected before the error.
        /// </summary>
        private static List<UserAccount> Find(string name, string className)
        {
            List<UserAccount> users = new List<UserAccount>();

            string condition = string.Format(DomainCondition, EscapeWql(Environment.MachineName));

            if (!string.IsNullOrEmpty(name))
            {
                // Matching is by prefix only. Characters such as % or _ in the name still act as
                // LIKE wildcards.
                condition += string.Format(NamePatternCondition, EscapeWql(name));
            }

            try
            {
                // Built inside the try: a host without WMI (Mono) already fails here.
                SelectQuery query = new SelectQuery(className, condition);
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);

                foreach (ManagementObject mObject in searcher.Get())
                {
                    users.Add(CreateUserAccount(mObject));
                }
            }
            catch (Exception me) // Could be exception 0x80041002 no instances available
            {
                System.Console.WriteLine(me.ToString());
            }

            return users;
        }

        // Escapes a value for use inside a quoted WQL string literal.
        private static string EscapeWql(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            // Backslashes are doubled before quotes are escaped. Doing it the other way round
            // would double the backslash added for each quote.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        private static UserAccount CreateUserAccount(ManagementObject mObject)
        {
            UserAccount userAccount = null;

            string className = mObject.ClassPath.ClassName;
            if (className != Win32_Group && className != Win32_UserAccount)
                throw new ArgumentException("The ManagementObject specified does not represent a Windows user or group.");
            
            userAccount = new UserAccount();
            userAccount.AccountType = className == Win32_UserAccount ? AccountType.User : AccountType.Group;
            string name = mObject["Name"] as string;
            string caption = mObject["Caption"] as string;
            string sid = mObject["SID"] as string;
            string domain = mObject["Domain"] as string;
            // Empty or missing WMI properties leave the UserAccount property at its default rather
            // than setting an empty string.
            if (!string.IsNullOrEmpty(name))
            {
                userAccount.Name = name;
            }
            if (!string.IsNullOrEmpty(caption))
            {
                userAccount.Caption = caption;
            }
            if (!string.IsNullOrEmpty(domain))
            {
                userAccount.Domain = domain;
            }
            if (!string.IsNullOrEmpty(sid))
            {
                userAccount.SID = sid;
            }

            return userAccount;
        }
    }
}
