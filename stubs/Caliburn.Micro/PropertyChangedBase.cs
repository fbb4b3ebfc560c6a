// Stand-in for Caliburn.Micro's PropertyChangedBase and BindableCollection<T> (change notification marshalled to the UI thread).
namespace Caliburn.Micro
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq.Expressions;

    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public PropertyChangedBase()
        {
            IsNotifying = true;
        }

        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        // Not a field of the model: grids that list a model's properties leave it out.
        [Browsable(false)]
        public bool IsNotifying { get; set; }

        /// <summary>Raises a change for every property.</summary>
        public void Refresh()
        {
            NotifyOfPropertyChange(string.Empty);
        }

        public virtual void NotifyOfPropertyChange(string propertyName)
        {
            if (IsNotifying)
                Execute.OnUIThread(() => OnPropertyChanged(new PropertyChangedEventArgs(propertyName)));
        }

        public void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            NotifyOfPropertyChange(property.GetMemberInfo().Name);
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged(this, e);
        }
    }

    public class BindableCollection<T> : ObservableCollection<T>
    {
        public BindableCollection()
        {
            IsNotifying = true;
        }

        public bool IsNotifying { get; set; }

        /// <summary>Adds the items with one Reset notification at the end.</summary>
        public void AddRange(IEnumerable<T> items)
        {
            Execute.OnUIThread(() =>
            {
                var previous = IsNotifying;
                IsNotifying = false;
                foreach (var item in items)
                    InsertItem(Count, item);
                IsNotifying = previous;
                Refresh();
            });
        }

        public void NotifyOfPropertyChange(string propertyName)
        {
            if (IsNotifying)
                Execute.OnUIThread(() => OnPropertyChanged(new PropertyChangedEventArgs(propertyName)));
        }

        public void Refresh()
        {
            Execute.OnUIThread(() =>
            {
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            });
        }

        protected override void InsertItem(int index, T item)
        {
            Execute.OnUIThread(() => base.InsertItem(index, item));
        }

        protected override void SetItem(int index, T item)
        {
            Execute.OnUIThread(() => base.SetItem(index, item));
        }

        protected override void RemoveItem(int index)
        {
            Execute.OnUIThread(() => base.RemoveItem(index));
        }

        protected override void ClearItems()
        {
            Execute.OnUIThread(() => base.ClearItems());
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (IsNotifying)
                base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (IsNotifying)
                base.OnPropertyChanged(e);
        }
    }

    public static class ExpressionExtensions
    {
        public static System.Reflection.MemberInfo GetMemberInfo(this Expression expression)
        {
            var lambda = (LambdaExpression)expression;
            var body = lambda.Body is UnaryExpression unary ? unary.Operand : lambda.Body;
            return ((MemberExpression)body).Member;
        }
    }
}
