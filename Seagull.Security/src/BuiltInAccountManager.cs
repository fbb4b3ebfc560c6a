/*
 * Matches a name prefix against a fixed list of well-known SIDs, translating each to its account
 * name and returning matches as group accounts.
 */
using System;
using System.Security.Principal;
using System.Collections.Generic;

namespace Seagull.Security
{
    class BuiltInAccountManager
    {
        static readonly String[] _builtInAccountSids = new String[] 
        { 
            /*0:*/ "S-1-1-0",   // Everyone - All Users
        };

        public static List<UserAccount> Find(String name)
        {
            List<UserAccount> accounts = new List<UserAccount>();
            foreach (String sid in _builtInAccountSids)
            {
                try
                {
                    SecurityIdentifier si = new SecurityIdentifier(sid);
                    NTAccount na = (NTAccount)si.Translate(typeof(NTAccount));
                    String username = na.Value;
                    // Translated names can come back as "DOMAIN\name"; only the part after the
                    // backslash is compared and stored.
                    if (username.Contains("\\"))
                        username = username.Split('\\')[1];
                    // Case-insensitive prefix match, so an empty name matches every entry that
                    // translates. A null name throws here, the catch swallows it, and the list
                    // comes back empty.
                    if (username.ToLowerInvariant().StartsWith(name.ToLowerInvariant()))
                    {
                        UserAccount account = new UserAccount();
                        account.Name = username;
                        account.SID = sid;
                        account.AccountType = AccountType.Group;

                        accounts.Add(account);
                    }
                }
                catch (Exception)
                {
                }
            }

            return accounts;
        }
    }
}
