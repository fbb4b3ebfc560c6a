namespace Seagull.Wpf.Mvvm
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using Caliburn.Micro;

    /// <summary>A screen shown for a parent screen (Parent), whose SetProperty raises a change only when the value differs.</summary>
    public class ParentedNotifierScreenBase : Screen
    {
        protected bool SetProperty<T>(ref T field, T value, Expression<Func<T>> property)
        {
            return NotifierSupport.SetProperty(ref field, value, property, NotifyOfPropertyChange);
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
