using System.Collections.Generic;

namespace TorraTia.ConnectionDialog.Model
{
    /// <summary>
    /// Hands out numeric ids from Seed upward: the smallest id not in use comes next, and released ids are
    /// handed out again.
    /// </summary>
    internal class UIDManager
    {
        private readonly HashSet<int> _inUse = new HashSet<int>();

        public UIDManager(int seed)
        {
            Seed = seed;
        }

        public int Seed { get; set; }

        public bool IdInUse(int id)
        {
            return _inUse.Contains(id);
        }

        /// <summary>
        /// Marks id as used; false when it already is.
        /// </summary>
        public bool Reserve(int id)
        {
            return _inUse.Add(id);
        }

        public void Release(int id)
        {
            _inUse.Remove(id);
        }

        public void ReleaseAll()
        {
            _inUse.Clear();
        }

        /// <summary>
        /// The smallest free id from Seed up, reserved when reserve is true.
        /// </summary>
        public int NextAvailable(bool reserve)
        {
            int id = Seed;
            while (_inUse.Contains(id))
            {
                id++;
            }
            if (reserve)
            {
                _inUse.Add(id);
            }
            return id;
        }
    }
}
