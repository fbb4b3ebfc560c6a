using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace Seagull.Security
{
    /// <summary>
    /// Access list of one application: allow and deny entries, each an account (by name or by
    /// SID) with a rights mask. A user's effective rights are the allow bits of every entry that
    /// names the user, a group the user is in, or Everyone, less the deny bits of such entries.
    /// </summary>
    public class SecurityBase
    {
        public enum Credentials { Check, Override, Signature }

        private const string EveryoneSid = "S-1-1-0";

        private class Ace
        {
            public string Name;
            public string Sid;
            public uint Mask;
            public bool Deny;
        }

        private readonly List<Ace> _aces = new List<Ace>();

        public void AddAccessAceByName(string name, uint mask)
        {
            _aces.Add(new Ace { Name = name, Mask = mask });
        }

        public void AddDenyAceByName(string name, uint mask)
        {
            _aces.Add(new Ace { Name = name, Mask = mask, Deny = true });
        }

        public void AddAccessAceBySID(string sid, uint mask)
        {
            _aces.Add(new Ace { Sid = sid, Mask = mask });
        }

        public void AddDenyAceBySID(string sid, uint mask)
        {
            _aces.Add(new Ace { Sid = sid, Mask = mask, Deny = true });
        }

        public uint GetEffectiveRightsForUserName(string userName)
        {
            // The SID lets entries made by SID (domain accounts) apply too.
            string sid = null;
            try
            {
                sid = new NTAccount(userName).Translate(typeof(SecurityIdentifier)).Value;
            }
            catch (Exception)
            {
            }
            return GetEffectiveRights(sid, userName);
        }

        public uint GetEffectiveRightsForUserSID(string sid)
        {
            // The account name lets entries made by name (local users and groups) apply too.
            string userName = null;
            try
            {
                userName = new SecurityIdentifier(sid).Translate(typeof(NTAccount)).Value;
            }
            catch (Exception)
            {
            }
            return GetEffectiveRights(sid, userName);
        }

        private uint GetEffectiveRights(string sid, string userName)
        {
            uint allow = 0;
            uint deny = 0;
            WindowsPrincipal principal = null;
            bool principalLooked = false;
            foreach (Ace ace in _aces)
            {
                bool applies = ace.Sid != null
                    ? ace.Sid == EveryoneSid || string.Equals(ace.Sid, sid, StringComparison.OrdinalIgnoreCase)
                    : IsEveryone(ace.Name) || (userName != null && SameAccount(ace.Name, userName));
                if (!applies && userName != null)
                {
                    // Otherwise the entry may name a group the user is in.
                    if (!principalLooked)
                    {
                        principal = GetPrincipal(userName);
                        principalLooked = true;
                    }
                    applies = principal != null && IsInRole(principal, ace);
                }

                if (applies)
                {
                    if (ace.Deny)
                        deny |= ace.Mask;
                    else
                        allow |= ace.Mask;
                }
            }
            return allow & ~deny;
        }

        private static bool IsEveryone(string name)
        {
            try
            {
                string everyone = new SecurityIdentifier(EveryoneSid).Translate(typeof(NTAccount)).Value;
                return SameAccount(name, everyone);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Compares account names with or without their domain part.
        /// </summary>
        private static bool SameAccount(string a, string b)
        {
            if (string.Equals(a, b, StringComparison.OrdinalIgnoreCase))
                return true;
            if (a.Contains("\\") && b.Contains("\\"))
                return false;
            return string.Equals(ShortName(a), ShortName(b), StringComparison.OrdinalIgnoreCase);
        }

        private static string ShortName(string name)
        {
            int i = name.LastIndexOf('\\');
            return i < 0 ? name : name.Substring(i + 1);
        }

        private static WindowsPrincipal GetPrincipal(string userName)
        {
            try
            {
                WindowsIdentity current = WindowsIdentity.GetCurrent();
                if (SameAccount(current.Name, userName))
                    return new WindowsPrincipal(current);
                return new WindowsPrincipal(new WindowsIdentity(ShortName(userName)));
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool IsInRole(WindowsPrincipal principal, Ace ace)
        {
            try
            {
                if (ace.Sid != null)
                    return principal.IsInRole(new SecurityIdentifier(ace.Sid));
                return principal.IsInRole(ace.Name) || principal.IsInRole(ShortName(ace.Name));
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
