// Stand-in for Caliburn.Micro's conductors: Conductor<T> (one item) and Conductor<T>.Collection.OneActive (a list, one active).
namespace Caliburn.Micro
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>What a conducted screen's TryClose asks of its conductor.</summary>
    internal interface IConductor
    {
        void CloseItem(object item);
    }

    public abstract class ConductorBase<T> : Screen, IConductor where T : class
    {
        public abstract void ActivateItem(T item);

        internal abstract void CloseItem(T item);

        void IConductor.CloseItem(object item)
        {
            CloseItem((T)item);
        }

        /// <summary>Called after an attempt to activate an item.</summary>
        protected virtual void OnActivationProcessed(T item, bool success)
        {
        }

        private protected virtual T EnsureItem(T newItem)
        {
            var child = newItem as Screen;
            if (child != null && child.Parent != this)
                child.Parent = this;
            return newItem;
        }
    }

    public abstract class ConductorBaseWithActiveItem<T> : ConductorBase<T> where T : class
    {
        private T activeItem;

        public T ActiveItem
        {
            get { return activeItem; }
            set { ActivateItem(value); }
        }

        /// <summary>Deactivates the current item (closing it when asked) and activates the new one if this conductor is active.</summary>
        private protected void ChangeActiveItem(T newItem, bool closePrevious)
        {
            ScreenExtensions.TryDeactivate(activeItem, closePrevious);
            newItem = EnsureItem(newItem);
            if (IsActive)
                ScreenExtensions.TryActivate(newItem);
            activeItem = newItem;
            NotifyOfPropertyChange("ActiveItem");
            OnActivationProcessed(activeItem, true);
        }

        /// <summary>An item that is already active is only activated again (when this conductor is active).</summary>
        private protected bool IsActiveItem(T item)
        {
            if (item == null || !item.Equals(ActiveItem))
                return false;
            if (IsActive)
                ScreenExtensions.TryActivate(item);
            OnActivationProcessed(item, true);
            return true;
        }

        protected override void OnActivate()
        {
            ScreenExtensions.TryActivate(ActiveItem);
        }

        protected override void OnDeactivate(bool close)
        {
            ScreenExtensions.TryDeactivate(ActiveItem, close);
        }
    }

    public class Conductor<T> : ConductorBaseWithActiveItem<T> where T : class
    {
        public override void ActivateItem(T item)
        {
            if (!IsActiveItem(item))
                ChangeActiveItem(item, true);
        }

        internal override void CloseItem(T item)
        {
            if (item != null && item.Equals(ActiveItem))
                ChangeActiveItem(default(T), true);
        }

        public class Collection
        {
            /// <summary>Holds many items, one of them active; closing the active one activates a neighbour.</summary>
            public class OneActive : ConductorBaseWithActiveItem<T>
            {
                private readonly BindableCollection<T> items = new BindableCollection<T>();

                public OneActive()
                {
                    items.CollectionChanged += (s, e) =>
                    {
                        if (e.NewItems != null)
                            foreach (var item in e.NewItems.OfType<Screen>())
                                item.Parent = this;
                    };
                }

                public BindableCollection<T> Items
                {
                    get { return items; }
                }

                public override void ActivateItem(T item)
                {
                    if (!IsActiveItem(item))
                        ChangeActiveItem(item, false);
                }

                internal override void CloseItem(T item)
                {
                    if (item == null)
                        return;
                    if (item.Equals(ActiveItem))
                        ChangeActiveItem(DetermineNextItemToActivate(items, items.IndexOf(item)), true);
                    else
                        ScreenExtensions.TryDeactivate(item, true);
                    items.Remove(item);
                }

                private static T DetermineNextItemToActivate(IList<T> list, int lastIndex)
                {
                    var toRemoveAt = lastIndex - 1;
                    if (toRemoveAt == -1 && list.Count > 1)
                        return list[1];
                    if (toRemoveAt > -1 && toRemoveAt < list.Count - 1)
                        return list[toRemoveAt];
                    return default(T);
                }

                private protected override T EnsureItem(T newItem)
                {
                    if (newItem == null)
                        return null;
                    var index = items.IndexOf(newItem);
                    if (index == -1)
                        items.Add(newItem);
                    else
                        newItem = items[index];
                    return base.EnsureItem(newItem);
                }

                protected override void OnDeactivate(bool close)
                {
                    if (close)
                    {
                        foreach (var item in items.ToList())
                            ScreenExtensions.TryDeactivate(item, true);
                        items.Clear();
                    }
                    else
                    {
                        ScreenExtensions.TryDeactivate(ActiveItem, false);
                    }
                }
            }
        }
    }
}
