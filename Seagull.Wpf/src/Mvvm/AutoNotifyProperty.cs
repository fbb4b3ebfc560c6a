namespace Seagull.Wpf.Mvvm
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using Caliburn.Micro;

    /// <summary>
    /// The backing store of one property: setting Value raises the owner's change notification under the property's
    /// name (only when the value differs, if so asked).
    /// </summary>
    public class AutoNotifyProperty<T>
    {
        private readonly string _propertyName;
        private readonly Action<string> _notify;
        private readonly bool _notifyOnlyWhenChanged;
        private T _value;

        public AutoNotifyProperty(Expression<Func<T>> property, Action<string> notify, bool notifyOnlyWhenChanged = false)
        {
            _propertyName = property.GetMemberInfo().Name;
            _notify = notify;
            _notifyOnlyWhenChanged = notifyOnlyWhenChanged;
        }

        public string PropertyName
        {
            get { return _propertyName; }
        }

        public virtual T Value
        {
            get { return _value; }
            set
            {
                if (_notifyOnlyWhenChanged && EqualityComparer<T>.Default.Equals(_value, value))
                    return;
                _value = value;
                _notify(_propertyName);
            }
        }
    }

    /// <summary>An <see cref="AutoNotifyProperty{T}"/> that remembers its accepted value: IsChanged while Value differs from it.</summary>
    public class AutoNotifyPropertyWithChangeTracking<T> : AutoNotifyProperty<T>, IRevertibleChangeTracking
    {
        private T _acceptedValue;

        public AutoNotifyPropertyWithChangeTracking(Expression<Func<T>> property, Action<string> notify, bool notifyOnlyWhenChanged = false)
            : base(property, notify, notifyOnlyWhenChanged)
        {
        }

        public bool IsChanged
        {
            get { return !EqualityComparer<T>.Default.Equals(_acceptedValue, Value); }
        }

        public void AcceptChanges()
        {
            _acceptedValue = Value;
        }

        public void RejectChanges()
        {
            Value = _acceptedValue;
        }
    }
}
