using System;
using System.Collections.Generic;

namespace Seagull.Repository
{
    /// <summary>
    /// A list of repository items; items are matched by their full name, ignoring case.
    /// </summary>
    public class RepositoryItemCollection<T> : List<T> where T : RepositoryItem
    {
        public bool ContainsItem(T item)
        {
            return item != null && FindIndex(i => string.Equals(i.FullName, item.FullName, StringComparison.OrdinalIgnoreCase)) >= 0;
        }

        public bool RemoveItem(T item)
        {
            return item != null && RemoveAll(i => string.Equals(i.FullName, item.FullName, StringComparison.OrdinalIgnoreCase)) > 0;
        }

        public bool RemoveItemByName(string name)
        {
            return RemoveAll(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)) > 0;
        }
    }

    public class RepositoryFileCollection : RepositoryItemCollection<RepositoryFile>
    {
    }

    public class RepositoryFolderCollection : RepositoryItemCollection<RepositoryFolder>
    {
    }
}
