/*
 * Presents a Librarian vault item as a repository file. Name and full name are copied from the
 * item's Name and Path when it is attached. Times, size and the vault metadata, such as revision,
 * lock, transaction and publication state, are read from the wrapped VaultItem on every access.
 * Times cannot be set through this class.
 */
using System;
using Seagull.Librarian.Core;
using Seagull.Repository.Interfaces;

namespace Seagull.Repository.Repositories.Librarian
{
    internal class Librarian_FileInfo : RepositoryFileInfo, ILibrarian_FileInfo
    {
        /// <summary>
        /// This stays null until UpdateVaultItem runs. Every delegating member therefore needs an
        /// instance that was built from a VaultItem or updated with one.
        /// </summary>
        private VaultItem _vaultItem;
        private bool _supported;

        /// <summary>
        /// Creates an empty wrapper: Supported is false and no vault item is attached.
        /// </summary>
        public Librarian_FileInfo()
        { }

        public Librarian_FileInfo(VaultItem item)
        {
            // The item is attached first, so Name and FullName are set before the instance is
            // exposed through the base Librarian property.
            UpdateVaultItem(item);
            _supported = true;
            Librarian = this;
        }

        public override DateTime CreationTime
        {
            get { return _vaultItem.CreatedTime; }
            set { throw new NotSupportedException(); }
        }

        public override DateTime LastWriteTime
        {
            get { return _vaultItem.LastWriteTime; }
            set { throw new NotSupportedException(); }
        }

        public override long Length
        {
            get { return _vaultItem.Size; }
        }

        #region IVaultItem

        /// <summary>
        /// True only for instances built from a VaultItem. The parameterless constructor leaves it
        /// false.
        /// </summary>
        public bool Supported
        {
            get { return _supported; }
        }

        public int Revision
        {
            get { return _vaultItem.Revision; }
        }

        public int HeadRevision
        {
            get { return _vaultItem.HeadRevision; }
        }

        public bool Locked
        {
            get { return _vaultItem.Locked; }
        }

        public string Comment
        {
            get { return _vaultItem.Comment; }
        }

        public string DomainUserName
        {
            get { return _vaultItem.DomainUserName; }
        }

        public string UserName
        {
            get { return _vaultItem.UserName; }
        }

        public string UserDiplayName
        {
            get { return _vaultItem.UserDisplayName; }
        }

        public string UserPrincpalName
        {
            get { return _vaultItem.UserPrincipalName; }
        }

        public string Computer
        {
            get { return _vaultItem.Computer; }
        }
        
        public bool IsDeleted
        {
            get { return _vaultItem.IsDeleted; }
        }

        public string State
        {
            get { return _vaultItem.State; }
        }

        public string LockUser
        {
            get { return _vaultItem.LockUser; }
        }

        public int Transaction
        {
            get { return _vaultItem.Transaction; }
        }

        public int TransactionID
        {
            get { return _vaultItem.TransactionID; }
        }

        public string TransactionPath
        {
            get { return _vaultItem.TransactionPath; }
        }

        public string Action
        {
            get { return _vaultItem.Action; }
        }

        public bool IsPublished
        {
            get { return _vaultItem.IsPublished; }
        }

        public int ItemID
        {
            get { return _vaultItem.ItemID; }
        }

        public bool IsInDraft
        {
            get { return _vaultItem.IsInDraft; }
        }

        public string ConnectionString
        {
            get { return _vaultItem.ConnectionString; }
        }

        #endregion IVaultItem

        #region PRIVATE HELPERS

        /// <summary>
        /// Swapping in a new item refreshes Name and FullName at once. The other members follow on
        /// their own, because they read from the item on each access.
        /// </summary>
        internal void UpdateVaultItem(VaultItem item)
        {
            _vaultItem = item;
            Name = _vaultItem.Name;
            FullName = _vaultItem.Path;
        }

        #endregion PRIVATE HELPERS
    }
}
