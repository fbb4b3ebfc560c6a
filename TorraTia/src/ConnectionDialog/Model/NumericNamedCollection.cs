/*
 * Keeps a list of named items alongside a UIDManager that tracks which numeric ids are taken.
 * Items shown by number have their Id reserved on Add and released on Remove, on Clear and when
 * renamed to a text name. Items using an assigned name hold no reservation when added. Add, Clear
 * and Remove hide the base methods, so the bookkeeping happens only when they are called through
 * this type.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TorraTia.ConnectionDialog.Interfaces;

namespace TorraTia.ConnectionDialog.Model
{
    internal class NumericNamedCollection<T> : Collection<T> where T : INumericNamedIdentifier
    {
        /// <summary>
        /// Constructed with 1; IDSeed reads and writes this same manager's seed.
        /// </summary>
        UIDManager _idManager = new UIDManager(1);
        public INumericNamedIdentifierFactory<T> Factory { get; set; }

        public int IDSeed
        {
            get { return _idManager.Seed; }
            set { _idManager.Seed = value; }
        }

        public NumericNamedCollection(INumericNamedIdentifierFactory<T> factory)
        {
            Factory = factory;
        }

        public bool IdInUse(int id)
        {
            return _idManager.IdInUse(id);
        }

        public new void Add(T item)
        {
            if(item == null)
                return;

            // A numbered item is added only when Reserve of its Id returns true. Otherwise it is
            // dropped without notice.
            if(item.IsUsingAssignedName == false)
            {
                if(_idManager.Reserve(item.Id))
                    base.Add(item);
            }
            else
            {
                base.Add(item);
            }
        }

        public new void Clear()
        {
            base.Clear();
            _idManager.ReleaseAll();
        }

        public new bool Remove(T item)
        {
            if(item == null || Contains(item) == false)
                return false;
            if(item.IsUsingAssignedName == false)
                _idManager.Release(item.Id);
            return base.Remove(item);
        }

        /// <summary>
        /// Returns false for a null item, a blank name or a name the item already has. Returns null
        /// when the name or number clashes with another item, and true once the change is made.
        /// </summary>
        public bool? Rename(T item, string newName)
        {
            if (item == null || string.IsNullOrWhiteSpace(newName))
                return false;

            if (item.AssignedName == newName || item.DisplayName == newName)
                return false;

            if (this.Any(element => element.DisplayName == newName))
                return null;

            if (this.Any(element => element.AssignedName == newName))
                return null;

            int newIdCandidate;
            // Decides whether the new name is the user-facing number form. When it is,
            // newIdCandidate carries the parsed id.
            var isIdRatherThanString = item.Transformer.ExtractUserFriendyNumber(newName, out newIdCandidate);

            if(!string.IsNullOrWhiteSpace(item.InternalName))
            {
                if(isIdRatherThanString)
                {//newName is a number
                    // For example, an item with Id 3 is renamed to a name that parses to 7. If 7
                    // is free, 3 is released and 7 is reserved; if 7 is taken, nothing changes.
                    if (_idManager.IdInUse(newIdCandidate))
                        return null;

                    _idManager.Release(item.Id);
                    item.Id = newIdCandidate;
                    _idManager.Reserve(item.Id);
                }
                else
                {//newName is a string rather than a number (wasn't a number-like-string)
                    _idManager.Release(item.Id);
                    item.InternalName = null;
                    item.AssignedName = newName;
                }
            }
            else
            {
                if (isIdRatherThanString)
                {//newName is a number
                    if (_idManager.IdInUse(newIdCandidate))
                        return null;

                    // Unlike the branch above, the previous Id is not released before the new one
                    // is reserved.
                    item.Id = newIdCandidate;
                    _idManager.Reserve(item.Id);
                    item.AssignedName = null; //no longer a username, now will use an id number
                }
                else
                {//newName is a string rather than a number
                    item.AssignedName = newName;
                }
            }
            return true;
        }

        public T CreateAndAddNewItem(object additionalContext = null)
        {
            // The id is reserved before the factory runs, so a null from the factory must hand it
            // back.
            int id = _idManager.NextAvailable(reserve: true);
            
            var item = Factory.CreateIdentifier(id, additionalContext);
            if(item == null)
            {
                _idManager.Release(id);
                return default(T);
            }
            
            // Uses base.Add rather than Add, because the id is already reserved and Add would try
            // to reserve it again.
            base.Add(item);
            return item;
        }

        /// <summary>
        /// With reserve true the caller owns the id. It must be handed back through ReleaseId if it
        /// goes unused.
        /// </summary>
        public int NextId(bool reserve = true)
        {
            return _idManager.NextAvailable(reserve);
        }

        public void ReleaseId(int id)
        {
            _idManager.Release(id);
        }
    }
}
