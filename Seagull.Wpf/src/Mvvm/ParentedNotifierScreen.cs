namespace Seagull.Wpf.Mvvm
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using Caliburn.Micro;

    /// <summary>A screen shown for a parent screen (Parent), whose SetProperty raises a change only when the value differs.</summary>
    public class ParentedNotifierScreenBase : Screen
    {
        /// <summary>When set, the screen's window is owned by the window of its Parent's view.</summary>
        public bool NeedsParenting { get; set; }

        protected bool SetProperty<T>(ref T field, T value, Expression<Func<T>> property)
        {
            return NotifierSupport.SetProperty(ref field, value, property, NotifyOfPropertyChange);
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
            var window = view as System.Windows.Window;
            var parent = Parent as IViewAware;
            var parentView = parent == null ? null : parent.GetView() as System.Windows.DependencyObject;
            if (NeedsParenting && window != null && parentView != null)
                window.Owner = System.Windows.Window.GetWindow(parentView);
        }
    }

    /// <summary>A <see cref="ScreenWithValidation{TViewModel}"/> shown for a parent screen, with SetProperty.</summary>
    public abstract class ParentedNotifierScreenWithValidation<TViewModel> : ScreenWithValidation<TViewModel>
        where TViewModel : ParentedNotifierScreenWithValidation<TViewModel>
    {
        protected bool SetProperty<T>(ref T field, T value, Expression<Func<T>> property)
        {
            return NotifierSupport.SetProperty(ref field, value, property, NotifyOfPropertyChange);
        }
    }

    internal static class NotifierSupport
    {
        public static bool SetProperty<T>(ref T field, T value, Expression<Func<T>> property, Action<string> notify)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            notify(property.GetMemberInfo().Name);
            return true;
        }
    }
}
