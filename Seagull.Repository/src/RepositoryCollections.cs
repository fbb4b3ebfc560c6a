using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Seagull.Repository
{
    /// <summary>
    /// A list of repository items that tells its watchers of changes (the document library shows it live);
    /// items are matched by their full name, ignoring case.
    /// </summary>
    public class RepositoryItemCollection<T> : ObservableCollection<T> where T : RepositoryItem
    {
        public bool ContainsItem(T item)
        {
            return item != null && this.Any(i => string.Equals(i.FullName, item.FullName, StringComparison.OrdinalIgnoreCase));
        }

        public bool RemoveItem(T item)
        {
            return item != null && RemoveWhere(i => string.Equals(i.FullName, item.FullName, StringComparison.OrdinalIgnoreCase));
        }

        public bool RemoveItemByName(string name)
        {
            return RemoveWhere(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                Add(item);
            }
        }

        private bool RemoveWhere(Func<T, bool> match)
        {
            T[] found = this.Where(match).ToArray();
            foreach (T item in found)
            {
                Remove(item);
            }
            return found.Length > 0;
        }
    }

    public class RepositoryFileCollection : RepositoryItemCollection<RepositoryFile>
    {
    }

    public class RepositoryFolderCollection : RepositoryItemCollection<RepositoryFolder>
    {
    }
}
