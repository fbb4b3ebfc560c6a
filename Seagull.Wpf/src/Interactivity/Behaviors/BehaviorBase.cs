namespace Seagull.Wpf.Interactivity.Behaviors
{
    using System.Windows;

    /// <summary>A behavior: an object attached to one element, connecting its event handlers while attached.</summary>
    public abstract class BehaviorBase : DependencyObject
    {
        public abstract void Attach(DependencyObject associatedObject);

        public abstract void Detach();

        /// <summary>Attaches a behavior to an element from XAML (local:BehaviorBase.Behavior="{...}").</summary>
        public static readonly DependencyProperty BehaviorProperty = DependencyProperty.RegisterAttached("Behavior",
            typeof(BehaviorBase), typeof(BehaviorBase), new PropertyMetadata(null, OnBehaviorChanged));

        public static BehaviorBase GetBehavior(DependencyObject element)
        {
            return (BehaviorBase)element.GetValue(BehaviorProperty);
        }

        public static void SetBehavior(DependencyObject element, BehaviorBase value)
        {
            element.SetValue(BehaviorProperty, value);
        }

        private static void OnBehaviorChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            (e.OldValue as BehaviorBase)?.Detach();
            (e.NewValue as BehaviorBase)?.Attach(element);
        }
    }

    public abstract class BehaviorBase<T> : BehaviorBase where T : DependencyObject
    {
        public T AssociatedObject { get; private set; }

        public override void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = (T)associatedObject;
            OnAttached();
        }

        public override void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
            OnConnectHandlers();
        }

        protected virtual void OnDetaching()
        {
            OnDisconnectHandlers();
        }

        public virtual void OnConnectHandlers()
        {
        }

        public virtual void OnDisconnectHandlers()
        {
        }
    }
}
