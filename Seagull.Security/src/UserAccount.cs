/*
 * Plain account record filled by the lookup code. The string fields default to empty strings
 * rather than null, and AccountType defaults to its enum default. Lookups that stop partway return
 * this object with only the fields set so far, so an empty string means that part was not
 * resolved.
 */
using System;

namespace Seagull.Security
{
    /// <summary>
    /// UserAccount class.
    /// </summary>
    public class UserAccount
    {
        public string Name
        {
            get{ return _displayName; }
            set{ _displayName = value; }
        }
        public string LogonName
        {
            get{ return _logonName; }
            set{ _logonName = value; }
        }
        public string SID
        {
            get{ return _sid; }
            set{ _sid = value; }
        }
        public string Caption
        {
            get{ return _caption; }
            set{ _caption = value; }
        }
        public string Domain
        {
            get{ return _domain; }
            set{ _domain = value; }
        }
        public AccountType AccountType
        {
            get{ return _type; }
            set{ _type = value; }
        }

        string _displayName = String.Empty;
        String _logonName = String.Empty;
        String _sid = String.Empty;
        String _caption = String.Empty;
        String _domain = String.Empty;
        AccountType _type;
    }
}
