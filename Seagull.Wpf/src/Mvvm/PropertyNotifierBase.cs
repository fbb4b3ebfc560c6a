namespace Seagull.Wpf.Mvvm
{
    using System;
    using System.Linq.Expressions;
    using Caliburn.Micro;

    /// <summary>
    /// A change-notifying base whose SetProperty stores a new value in its field and raises the change only when the
    /// value differs.
    /// </summary>
    public class PropertyNotifierBase : PropertyChangedBase
    {
        /// <summary>Returns true when the value changed (and the change was raised).</summary>
        protected bool SetProperty<T>(ref T field, T value, Expression<Func<T>> property)
        {
            return NotifierSupport.SetProperty(ref field, value, property, NotifyOfPropertyChange);
        }
    }
}
