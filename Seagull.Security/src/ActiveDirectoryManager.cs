/*
 * Searches the Active Directory global catalog for users and groups whose display name, common
 * name or logon name matches a text, and turns each hit into a UserAccount. Find starts from the
 * accounts BuiltInAccountManager returns, gets catalog server names from rootDSE, then runs a user
 * search and a group search through Query. Query tries the servers in order and moves the first
 * one that answers to the front of the shared list, so the group search starts with that server.
 * CanConnect is a separate check of whether the domain can be reached.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Principal;
using Exception = System.Exception;

namespace Seagull.Security
{
    public static class ActiveDirectoryManager
    {
        /// <summary>
        /// Name prefers displayname over cn. Domain is the first segment of canonicalname, so
        /// "corp.example/Users/Staff" gives "corp.example". Caption prefers the user principal
        /// name, and otherwise is the logon name, "@", and Domain. A missing attribute comes back
        /// empty from GetProperty and leaves its field unset.
        /// </summary>
        private static void AddUserAccount(ref List<UserAccount> accountList, SearchResult searchResult, AccountType acctType)
        {
            string displayName = GetProperty(searchResult, "displayname");
            string commonName = GetProperty(searchResult, "cn");
            string samAccountName = GetProperty(searchResult, "samaccountname");
            string userPrincipalName = GetProperty(searchResult, "userprincipalname");
            string canonicalName = GetProperty(searchResult, "canonicalname");
            // The binary SID is read directly, because GetProperty would turn the bytes into text.
            byte[] sidBytes = searchResult.Properties["objectsid"][0] as byte[];

            var account = new UserAccount();
            if (!string.IsNullOrEmpty(displayName))
            {
                account.Name = displayName;
            }
            else if (!string.IsNullOrEmpty(commonName))
            {
                account.Name = commonName;
            }
            if (!string.IsNullOrEmpty(samAccountName))
            {
                account.LogonName = samAccountName;
            }
            if (!string.IsNullOrEmpty(canonicalName))
            {
                account.Domain = canonicalName.Split('/')[0];
            }
            if (!string.IsNullOrEmpty(userPrincipalName))
            {
                account.Caption = userPrincipalName;
            }
            else if (!string.IsNullOrEmpty(account.Domain))
            {
                account.Caption = samAccountName + "@" + account.Domain;
            }
            if (sidBytes.Length > 0)
            {
                // Converts the binary SID to its string form, such as S-1-5-21-..., before storing
                // it on the account.
                var securityIdentifier = new SecurityIdentifier(sidBytes, 0);
                account.SID = securityIdentifier.ToString();
            }
            account.AccountType = acctType;
            accountList.Add(account);
        }

        private static void getDomainNames(out string distinguished, out List<string> dcs)
        {
            DirectoryEntry directoryEntry = new DirectoryEntry("GC://rootDSE");
            dcs = new List<string>();
            distinguished = directoryEntry.Properties["rootDomainNamingContext"][0] as string;
            foreach (object property in directoryEntry.Properties["dnsHostName"])
            {
                dcs.Add(property as string);
            }
            foreach (object property in directoryEntry.Properties["ldapServiceName"])
            {
                string text = property as string;
                dcs.Add(text.Substring(0, text.IndexOf(':')));
            }
        }

        /// <summary>
        /// Returns the first value of the attribute as text, or an empty string when the result
        /// does not carry that attribute.
        /// </summary>
        private static string GetProperty(SearchResult searchResult, string PropertyName)
        {
            if (searchResult.Properties.Contains(PropertyName))
            {
                return searchResult.Properties[PropertyName][0].ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Escapes the characters that are special in an LDAP filter into the \hex form, then
        /// appends a wildcard unless one is already there, which makes plain text a prefix match:
        /// "Sales (EU)" becomes "Sales \28EU\29*".
        /// </summary>
        private static string Normalize(string name)
        {
            // Backslash is escaped first so that the backslashes added by the later replacements
            // are not escaped a second time.
            name = name.Replace("\\", "\\5C");
            name = name.Replace("(", "\\28");
            name = name.Replace(")", "\\29");
            name = name.Replace("\0", "\\00");
            if (name.IndexOf('*') == -1)
            {
                name = name + "*";
            }
            return name;
        }

        /// <summary>
        /// These are the attributes loaded by every search; AddUserAccount reads all six of them.
        /// </summary>
        private static readonly string[] properties = new string[]
        {
            "displayname",
            "cn",
            "samaccountname",
            "userprincipalname",
            "objectsid",
            "canonicalname"
        };

        /// <summary>
        /// Returns the results from the first server whose FindAll does not throw. Returns null if
        /// no server answers or the list is empty. If server i answered, the first i entries are
        /// rotated to the end of the list: [a, b, c] with b answering becomes [b, c, a].
        /// </summary>
        private static SearchResultCollection Query(string query, List<string> domainControllers)
        {
            int i;
            for (i = 0; i < domainControllers.Count; i++)
            {
                string path = domainControllers[i];
                using (DirectoryEntry directoryEntry = new DirectoryEntry("GC://" + path))
                {
                    using (DirectorySearcher directorySearcher = new DirectorySearcher(directoryEntry, query))
                    {
                        string[] array = properties;
                        for (int j = 0; j < array.Length; j++)
                        {
                            string propertyName = array[j];
                            directorySearcher.PropertiesToLoad.Add(propertyName);
                        }
                        SearchResultCollection searchResult;
                        try
                        {
                            searchResult = directorySearcher.FindAll();
                        }
                        catch
                        {
                            // continue leaves both using blocks, so this server's entry and
                            // searcher are disposed before the next server is tried.
                            continue;
                        }
                        if (i != 0)
                        {
                            for (int j = 0; j < i; j++)
                            {
                                // Each pass moves the current head to the tail. Find passes this
                                // same list object to both searches, so the new order carries over
                                // to the next search.
                                domainControllers.Add(domainControllers[0]);
                                domainControllers.RemoveAt(0);
                            }
                        }
                        return searchResult;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Any type other than User or Group returns accounts unchanged. For the text "ann", the
        /// user filter is
        /// (&amp;(objectCategory=person)(objectClass=user)(|(displayname=ann*)(cn=ann*)(samaccountname=ann*))).
        /// </summary>
        private static List<UserAccount> FindAccounts(AccountType type, string name, ref List<UserAccount> accounts, List<string> dcs)
        {
            name = Normalize(name);
            string query;
            switch (type)
            {
                case AccountType.Group:
                    query = string.Format("(&(objectCategory=group)(|(displayname={0})(cn={0})(samaccountname={0})))", name);
                    break;
                case AccountType.User:
                    // objectCategory=person alone would also match contact objects; adding
                    // objectClass=user narrows the filter to user accounts.
                    query = string.Format("(&(objectCategory=person)(objectClass=user)(|(displayname={0})(cn={0})(samaccountname={0})))", name);
                    break;
                default:
                    return accounts;
            }
            try
            {
                // A null result from Query fails in the foreach below. Like any other exception
                // here, it is caught, and accounts added before the failure stay in the list.
                SearchResultCollection searchResultCollection = Query(query, dcs);

                using (searchResultCollection)
                {
                    foreach (SearchResult searchResult in searchResultCollection)
                    {
                        AddUserAccount(ref accounts, searchResult, type);
                    }
                }
                return accounts;
            }
            catch (Exception)
            {
            }
            return accounts;
        }

        /// <summary>
        /// Built-in accounts come first, then users, then groups. Errors from getDomainNames are
        /// not caught here and reach the caller.
        /// </summary>
        public static List<UserAccount> Find(string name)
        {
            List<UserAccount> accounts = BuiltInAccountManager.Find(name);
            string distinguished;
            List<string> domainControllers;
            getDomainNames(out distinguished, out domainControllers);
            FindAccounts(AccountType.User, name, ref accounts, domainControllers);
            FindAccounts(AccountType.Group, name, ref accounts, domainControllers);
            return accounts;
        }

        /// <summary>
        /// GetComputerDomain throws when the machine is not joined to a domain. The default
        /// DirectorySearcher searches the current domain, so any exception or an empty result gives
        /// false.
        /// </summary>
        public static bool CanConnect()
        {
            try
            {
                Domain.GetComputerDomain();
                var directorySearcher = new DirectorySearcher();
                var result = directorySearcher.FindOne();

                if (result != null)
                {
                    return true;
                }
            }
            catch
            { }

            return false;
        }

    }
}
