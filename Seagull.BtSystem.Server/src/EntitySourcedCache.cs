using System;
using System.Collections.Generic;

using Seagull.BtSystem.DataAccess;

namespace Seagull.BtSystem.Server
{
    /// <summary>
    /// When a cache is filled from its table: at start-up, when first used, or row by row as
    /// lookups miss.
    /// </summary>
    public enum ECacheLoadMethod
    {
        LoadAtStartUp,
        LoadAtInitialization,
        LoadAllCacheData,
        LoadOnCacheMiss
    }

    /// <summary>
    /// A cache of items read from a table. A lookup tries the cached items first; on a miss the
    /// prepared entity is looked up in the database (and, where asked, inserted) and the row is
    /// kept, up to m_capacity items (0 = no limit).
    /// </summary>
    internal abstract class EntitySourcedCache<T> where T : class
    {
        protected readonly ECacheLoadMethod m_loadMethod;
        protected int m_capacity;
        private readonly List<T> m_items = new List<T>();

        protected EntitySourcedCache(ECacheLoadMethod loadMethod)
        {
            m_loadMethod = loadMethod;
        }

        protected abstract T CopyItem(IDataEntity iEntity);

        public void Clear()
        {
            lock (m_items)
                m_items.Clear();
        }

        protected T Find<E>(Predicate<T> match, E entity) where E : IDataEntity
        {
            return Find<E>(match, entity, 1, false, ETableLockType.None);
        }

        protected T Find<E>(Predicate<T> match, E entity, ETableLockType lockType) where E : IDataEntity
        {
            return Find<E>(match, entity, 1, false, lockType);
        }

        /// <summary>
        /// Returns the cached item that matches, else the row found for the entity, else (when
        /// insert is true) the row inserted from it; attempts is the number of lookups tried
        /// when a concurrent insert makes the first one fail.
        /// </summary>
        protected T Find<E>(Predicate<T> match, E entity, int attempts, bool insert, ETableLockType lockType) where E : IDataEntity
        {
            lock (m_items)
            {
                T cached = m_items.Find(match);
                if (cached != null)
                    return cached;
            }
            T item = null;
            for (int attempt = 0; item == null && attempt < Math.Max(attempts, 1); attempt++)
            {
                if (entity.Find(false, true, lockType) > 0)
                    item = CopyItem(entity);
                else if (insert)
                {
                    bool unique;
                    entity.SaveUnique(out unique);
                    if (Support.Utils.IsValidID(entity.ID))
                        item = CopyItem(entity);
                }
            }
            if (item != null)
            {
                lock (m_items)
                {
                    if (m_capacity > 0 && m_items.Count >= m_capacity)
                        m_items.RemoveAt(0);
                    m_items.Add(item);
                }
            }
            return item;
        }
    }

    /// <summary>
    /// A cache of texts and their IDs, matched by the SHA1 key of the text.
    /// </summary>
    internal abstract class StringIdCache : EntitySourcedCache<StringKeyInfo>
    {
        protected StringIdCache(ECacheLoadMethod loadMethod)
            : base(loadMethod)
        {
        }

        protected abstract void ItemToEntity(StringKeyInfo item, string sText, IDataEntity iEntity);

        /// <summary>Returns the ID of the text, adding the text to its table if it is new.</summary>
        public int FindId(string sText, IDataEntity entity)
        {
            StringKeyInfo target = new StringKeyInfo(sText ?? string.Empty);
            ItemToEntity(target, sText, entity);
            StringKeyInfo item = Find(target.MatchKey, entity, 2, true, ETableLockType.None);
            return item != null ? item.ID : int.MinValue;
        }

        /// <summary>Returns the text of an ID, or an empty string.</summary>
        public string FindString(int id, IDataEntity entity)
        {
            StringKeyInfo target = new StringKeyInfo(id, string.Empty);
            ItemToEntity(target, null, entity);
            StringKeyInfo item = Find(target.MatchId, entity, 1, false, ETableLockType.None);
            return item != null ? item.Text : string.Empty;
        }
    }
}
