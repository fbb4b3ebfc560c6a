// Stand-in for Caliburn.Micro's screens: IScreen, Screen (initialize/activate/deactivate/close life cycle) and ConductWith.
namespace Caliburn.Micro
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public interface IHaveDisplayName
    {
        string DisplayName { get; set; }
    }

    public class ActivationEventArgs : EventArgs
    {
        public bool WasInitialized { get; set; }
    }

    public class DeactivationEventArgs : EventArgs
    {
        public bool WasClosed { get; set; }
    }

    public interface IActivate
    {
        bool IsActive { get; }
        void Activate();
        event EventHandler<ActivationEventArgs> Activated;
    }

    public interface IDeactivate
    {
        void Deactivate(bool close);
        event EventHandler<DeactivationEventArgs> Deactivated;
    }

    public interface IClose
    {
        void TryClose();
    }

    public interface IGuardClose : IClose
    {
        void CanClose(Action<bool> callback);
    }

    public interface IChild
    {
        object Parent { get; set; }
    }

    public interface IViewAware
    {
        void AttachView(object view, object context = null);
        object GetView(object context = null);
    }

    public interface IScreen : IHaveDisplayName, IActivate, IDeactivate, IGuardClose, System.ComponentModel.INotifyPropertyChanged
    {
    }

    /// <summary>Keeps the views attached to a view model; the window manager attaches them.</summary>
    public class ViewAware : PropertyChangedBase, IViewAware
    {
        private readonly Dictionary<object, object> views = new Dictionary<object, object>();
        private static readonly object DefaultContext = new object();

        public void AttachView(object view, object context = null)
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

    public class Screen : ViewAware, IScreen, IChild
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

        public bool IsInitialized
        {
            get { return isInitialized; }
            private set { isInitialized = value; NotifyOfPropertyChange("IsInitialized"); }
        }

        public event EventHandler<ActivationEventArgs> Activated = delegate { };
        public event EventHandler<DeactivationEventArgs> Deactivated = delegate { };

        /// <summary>Set by the window manager: closes the screen's window with a dialog result.</summary>
        internal Action<bool?> CloseView { get; set; }

        public void Activate()
        {
            if (IsActive)
                return;
            var initialized = false;
            if (!IsInitialized)
            {
                IsInitialized = initialized = true;
                OnInitialize();
            }
            IsActive = true;
            OnActivate();
            Activated(this, new ActivationEventArgs { WasInitialized = initialized });
        }

        public void Deactivate(bool close)
        {
            if (IsActive || (IsInitialized && close))
            {
                IsActive = false;
                OnDeactivate(close);
                Deactivated(this, new DeactivationEventArgs { WasClosed = close });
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

        public virtual void CanClose(Action<bool> callback)
        {
            callback(true);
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
        public static void TryActivate(object potentialActivatable)
        {
            var activator = potentialActivatable as IActivate;
            if (activator != null)
                activator.Activate();
        }

        public static void TryDeactivate(object potentialDeactivatable, bool close)
        {
            var deactivator = potentialDeactivatable as IDeactivate;
            if (deactivator != null)
                deactivator.Deactivate(close);
        }

        /// <summary>Activates, deactivates and closes the child whenever the parent does.</summary>
        public static void ConductWith<TChild, TParent>(this TChild child, TParent parent)
            where TChild : IActivate, IDeactivate
            where TParent : IActivate, IDeactivate
        {
            parent.Activated += (s, e) => child.Activate();
            parent.Deactivated += (s, e) => child.Deactivate(e.WasClosed);
        }
    }
}
