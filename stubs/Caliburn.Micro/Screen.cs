// Stand-in for Caliburn.Micro's screens: IScreen, Screen (initialize/activate/deactivate/close life cycle) and ConductWith.
namespace Caliburn.Micro
{
    using System;
    using System.Collections.Generic;

    public interface IActivate
    {
        bool IsActive { get; }
        void Activate();
    }

    public interface IDeactivate
    {
        void Deactivate(bool close);
    }

    public interface IViewAware
    {
        object GetView(object context = null);
    }

    public interface IScreen : IActivate, IDeactivate, System.ComponentModel.INotifyPropertyChanged
    {
        string DisplayName { get; set; }
    }

    /// <summary>Keeps the views attached to a view model; the window manager attaches them.</summary>
    public class ViewAware : PropertyChangedBase, IViewAware
    {
        private readonly Dictionary<object, object> views = new Dictionary<object, object>();
        private static readonly object DefaultContext = new object();

        internal void AttachView(object view, object context = null)
        {
            views[context ?? DefaultContext] = view;
            OnViewAttached(view, context);
        }

        public virtual object GetView(object context = null)
        {
            object view;
            views.TryGetValue(context ?? DefaultContext, out view);
            return view;
        }

        protected virtual void OnViewAttached(object view, object context)
        {
        }
    }

    public class Screen : ViewAware, IScreen
    {
        private bool isActive;
        private bool isInitialized;
        private object parent;
        private string displayName;

        public Screen()
        {
            displayName = GetType().FullName;
        }

        public virtual object Parent
        {
            get { return parent; }
            set { parent = value; NotifyOfPropertyChange("Parent"); }
        }

        public virtual string DisplayName
        {
            get { return displayName; }
            set { displayName = value; NotifyOfPropertyChange("DisplayName"); }
        }

        public bool IsActive
        {
            get { return isActive; }
            private set { isActive = value; NotifyOfPropertyChange("IsActive"); }
        }

        internal event Action Activated = delegate { };
        internal event Action<bool> Deactivated = delegate { };

        /// <summary>Set by the window manager: closes the screen's window with a dialog result.</summary>
        internal Action<bool?> CloseView { get; set; }

        public void Activate()
        {
            if (IsActive)
                return;
            if (!isInitialized)
            {
                isInitialized = true;
                OnInitialize();
            }
            IsActive = true;
            OnActivate();
            Activated();
        }

        public void Deactivate(bool close)
        {
            if (IsActive || (isInitialized && close))
            {
                IsActive = false;
                OnDeactivate(close);
                Deactivated(close);
            }
        }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate(bool close)
        {
        }

        public void TryClose()
        {
            TryClose(null);
        }

        /// <summary>Asks the conducting parent to close this screen, or else closes its window with the result.</summary>
        public virtual void TryClose(bool? dialogResult)
        {
            var conductor = Parent as IConductor;
            if (conductor != null)
                conductor.CloseItem(this);
            else if (CloseView != null)
                CloseView(dialogResult);
            else
                ((IDeactivate)this).Deactivate(true);
        }
    }

    public static class ScreenExtensions
    {
        internal static void TryActivate(object potentialActivatable)
        {
            var activator = potentialActivatable as IActivate;
            if (activator != null)
                activator.Activate();
        }

        internal static void TryDeactivate(object potentialDeactivatable, bool close)
        {
            var deactivator = potentialDeactivatable as IDeactivate;
            if (deactivator != null)
                deactivator.Deactivate(close);
        }

        /// <summary>Activates, deactivates and closes the child whenever the parent does.</summary>
        public static void ConductWith(this IScreen child, Screen parent)
        {
            parent.Activated += child.Activate;
            parent.Deactivated += child.Deactivate;
        }
    }
}
