using System;
using Seagull.Librarian.Core;

namespace Seagull.Repository.Repositories.Librarian
{
    /// <summary>
    /// Folder entry backed by a library (vault) item.
    /// </summary>
    internal class Librarian_DirectoryInfo : RepositoryFolderInfo
    {
        private VaultItem _vaultItem;

        public Librarian_DirectoryInfo(VaultItem item)
        {
            UpdateVaultItem(item);
        }

        internal void UpdateVaultItem(VaultItem item)
        {
            _vaultItem = item;
            Name = item.Name;
            FullName = item.Path;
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
    }
}
