namespace Seagull.Wpf.Mvvm
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using Caliburn.Micro;

    /// <summary>A property change of an item inside a collection: which item changed, and which property.</summary>
    public class PropertyChangedExEventArgs : PropertyChangedEventArgs
    {
        public PropertyChangedExEventArgs(object changedInstance, string propertyName)
            : base(propertyName)
        {
            ChangedInstance = changedInstance;
        }

        public object ChangedInstance { get; private set; }
    }

    /// <summary>A change-notifying object that counts itself changed after any property change, unless tracking is suspended.</summary>
    public class PropertyChangedBaseWithChangeTracking : PropertyChangedBase, IChangeTracking
    {
        private const string IsChangedName = "IsChanged";
        private bool _isChanged;

        public bool ChangeTrackingSuspended { get; set; }

        public bool IsChanged
        {
            get { return _isChanged; }
            protected set
            {
                _isChanged = value;
                NotifyOfPropertyChange(IsChangedName);
            }
        }

        public virtual void AcceptChanges()
        {
            IsChanged = false;
        }

        public override void NotifyOfPropertyChange(string propertyName)
        {
            if (propertyName != IsChangedName && !ChangeTrackingSuspended)
                IsChanged = true;
            base.NotifyOfPropertyChange(propertyName);
        }
    }

    /// <summary>
    /// Watches the items of a collection: raises ItemChanged for a property change of any item, and is changed once an
    /// item is added or removed or an item is itself changed.
    /// </summary>
    internal class ItemTracker
    {
        private readonly object _owner;
        private readonly Action<PropertyChangedExEventArgs> _itemChanged;
        private readonly Action _changed;

        public ItemTracker(object owner, Action<PropertyChangedExEventArgs> itemChanged, Action changed)
        {
            _owner = owner;
            _itemChanged = itemChanged;
            _changed = changed;
        }

        public bool StructureChanged { get; set; }

        public void Watch(object item)
        {
            var notifier = item as INotifyPropertyChanged;
            if (notifier != null)
                notifier.PropertyChanged += OnItemPropertyChanged;
        }

        public void Unwatch(object item)
        {
            var notifier = item as INotifyPropertyChanged;
            if (notifier != null)
                notifier.PropertyChanged -= OnItemPropertyChanged;
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _itemChanged(new PropertyChangedExEventArgs(sender, e.PropertyName));
            if (e.PropertyName == "IsChanged")
                _changed();
        }

        public bool IsChanged(IEnumerable items)
        {
            return StructureChanged || items.OfType<IChangeTracking>().Any(i => i.IsChanged);
        }

        public void AcceptChanges(IEnumerable items)
        {
            foreach (var item in items.OfType<IChangeTracking>().ToList())
                item.AcceptChanges();
            StructureChanged = false;
            _changed();
        }
    }

    public class ObservableCollectionWithItemAndChangeTracking<T> : ObservableCollection<T>, IChangeTracking
    {
        private readonly ItemTracker _tracker;

        public ObservableCollectionWithItemAndChangeTracking()
        {
            _tracker = new ItemTracker(this, e => ItemChanged?.Invoke(this, e), () => OnPropertyChanged(new PropertyChangedEventArgs("IsChanged")));
        }

        public event EventHandler<PropertyChangedExEventArgs> ItemChanged;

        public bool IsChanged
        {
            get { return _tracker.IsChanged(this); }
        }

        public void AcceptChanges()
        {
            _tracker.AcceptChanges(this);
        }

        /// <summary>Adds the item unless an equal one is there already; true when it was added.</summary>
        public bool SafeAdd(T item)
        {
            if (Contains(item))
                return false;
            Add(item);
            return true;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            _tracker.Watch(item);
            MarkChanged();
        }

        protected override void SetItem(int index, T item)
        {
            _tracker.Unwatch(this[index]);
            base.SetItem(index, item);
            _tracker.Watch(item);
            MarkChanged();
        }

        protected override void RemoveItem(int index)
        {
            _tracker.Unwatch(this[index]);
            base.RemoveItem(index);
            MarkChanged();
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
                _tracker.Unwatch(item);
            base.ClearItems();
            MarkChanged();
        }

        private void MarkChanged()
        {
            _tracker.StructureChanged = true;
            OnPropertyChanged(new PropertyChangedEventArgs("IsChanged"));
        }
    }

    public class ObservableDictionaryWithItemAndChangeTracking<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged, IChangeTracking
    {
        private readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();
        private readonly ItemTracker _tracker;

        public ObservableDictionaryWithItemAndChangeTracking()
        {
            _tracker = new ItemTracker(this, e => ItemChanged?.Invoke(this, e), () => RaisePropertyChanged("IsChanged"));
        }

        public event EventHandler<PropertyChangedExEventArgs> ItemChanged;
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsChanged
        {
            get { return _tracker.IsChanged(_items.Values); }
        }

        public void AcceptChanges()
        {
            _tracker.AcceptChanges(_items.Values);
        }

        public TValue this[TKey key]
        {
            get { return _items[key]; }
            set
            {
                TValue old;
                if (_items.TryGetValue(key, out old))
                    _tracker.Unwatch(old);
                _items[key] = value;
                _tracker.Watch(value);
                Changed();
            }
        }

        public ICollection<TKey> Keys
        {
            get { return _items.Keys; }
        }

        public ICollection<TValue> Values
        {
            get { return _items.Values; }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(TKey key, TValue value)
        {
            _items.Add(key, value);
            _tracker.Watch(value);
            Changed();
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public bool Remove(TKey key)
        {
            TValue old;
            if (!_items.TryGetValue(key, out old))
                return false;
            _tracker.Unwatch(old);
            _items.Remove(key);
            Changed();
            return true;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return Contains(item) && Remove(item.Key);
        }

        public void Clear()
        {
            foreach (var value in _items.Values)
                _tracker.Unwatch(value);
            _items.Clear();
            Changed();
        }

        public bool ContainsKey(TKey key)
        {
            return _items.ContainsKey(key);
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)_items).Contains(item);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _items.TryGetValue(key, out value);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)_items).CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void Changed()
        {
            _tracker.StructureChanged = true;
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            RaisePropertyChanged("Count");
            RaisePropertyChanged("IsChanged");
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
