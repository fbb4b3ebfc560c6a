using System;
using System.Collections.Generic;

namespace Seagull.Librarian.Core
{
    /// <summary>
    /// A library item's properties by name. Used three ways: as what a query returns, as the properties a
    /// transaction sets (e.g. its Comment), and as a match template (only the properties set are compared).
    /// </summary>
    public class VaultItem : Dictionary<VaultItem.Property, object>
    {
        public enum Property
        {
            ItemID,
            Path,
            Name,
            IsDirectory,
            IsDeleted,
            Revision,
            HeadRevision,
            Comment,
            Locked,
            LockedByUser,
            CreatedTime,
            LastWriteTime,
            Size,
            IsPublished,
            IsInDraft,
            State,
            Transaction,
            TransactionID,
            TransactionPath,
            Action,
            Computer,
            UserName,
            DomainUserName,
            UserDisplayName,
            UserPrincipalName,
            ConnectionString,
            Bytes,
            Preview
        }

        private T Value<T>(Property property)
        {
            object value;
            return TryGetValue(property, out value) && value is T ? (T)value : default(T);
        }

        public int ItemID { get { return Value<int>(Property.ItemID); } set { this[Property.ItemID] = value; } }
        public string Path { get { return Value<string>(Property.Path); } set { this[Property.Path] = value; } }
        public string Name { get { return Value<string>(Property.Name); } set { this[Property.Name] = value; } }
        public bool IsDirectory { get { return Value<bool>(Property.IsDirectory); } set { this[Property.IsDirectory] = value; } }
        public bool IsDeleted { get { return Value<bool>(Property.IsDeleted); } set { this[Property.IsDeleted] = value; } }
        public int Revision { get { return Value<int>(Property.Revision); } set { this[Property.Revision] = value; } }
        public int HeadRevision { get { return Value<int>(Property.HeadRevision); } set { this[Property.HeadRevision] = value; } }
        public string Comment { get { return Value<string>(Property.Comment); } set { this[Property.Comment] = value; } }
        public bool Locked { get { return Value<bool>(Property.Locked); } set { this[Property.Locked] = value; } }
        public string LockUser { get { return Value<string>(Property.LockedByUser); } set { this[Property.LockedByUser] = value; } }
        public DateTime CreatedTime { get { return Value<DateTime>(Property.CreatedTime); } set { this[Property.CreatedTime] = value; } }
        public DateTime LastWriteTime { get { return Value<DateTime>(Property.LastWriteTime); } set { this[Property.LastWriteTime] = value; } }
        public int Size { get { return Value<int>(Property.Size); } set { this[Property.Size] = value; } }
        public bool IsPublished { get { return Value<bool>(Property.IsPublished); } set { this[Property.IsPublished] = value; } }
        public bool IsInDraft { get { return Value<bool>(Property.IsInDraft); } set { this[Property.IsInDraft] = value; } }
        public string State { get { return Value<string>(Property.State); } set { this[Property.State] = value; } }
        public int Transaction { get { return Value<int>(Property.Transaction); } set { this[Property.Transaction] = value; } }
        public int TransactionID { get { return Value<int>(Property.TransactionID); } set { this[Property.TransactionID] = value; } }
        public string TransactionPath { get { return Value<string>(Property.TransactionPath); } set { this[Property.TransactionPath] = value; } }
        public string Action { get { return Value<string>(Property.Action); } set { this[Property.Action] = value; } }
        public string Computer { get { return Value<string>(Property.Computer); } set { this[Property.Computer] = value; } }
        public string UserName { get { return Value<string>(Property.UserName); } set { this[Property.UserName] = value; } }
        public string DomainUserName { get { return Value<string>(Property.DomainUserName); } set { this[Property.DomainUserName] = value; } }
        public string UserDisplayName { get { return Value<string>(Property.UserDisplayName); } set { this[Property.UserDisplayName] = value; } }
        public string UserPrincipalName { get { return Value<string>(Property.UserPrincipalName); } set { this[Property.UserPrincipalName] = value; } }
        public string ConnectionString { get { return Value<string>(Property.ConnectionString); } set { this[Property.ConnectionString] = value; } }
        public byte[] FileData { get { return Value<byte[]>(Property.Bytes); } set { this[Property.Bytes] = value; } }

        /// <summary>
        /// True when every property the template sets (empty strings aside) has the same value here.
        /// </summary>
        public bool Matches(VaultItem template)
        {
            if (template == null)
                return true;
            foreach (var pair in template)
            {
                if (pair.Value is string && ((string)pair.Value).Length == 0)
                    continue;
                object value;
                if (!TryGetValue(pair.Key, out value) || !Equals(value, pair.Value))
                    return false;
            }
            return true;
        }
    }
}
