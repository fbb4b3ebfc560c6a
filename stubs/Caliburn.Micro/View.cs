// Stand-in for Caliburn.Micro's View attached properties (XAML namespace http://www.caliburnproject.org): View.Model shows
// a model through its view, found by the ViewLocator in View.Context, as the content of the element that carries it.
[assembly: System.Windows.Markup.XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]

namespace Caliburn.Micro
{
    using System.Windows;
    using System.Windows.Controls;

    public static class View
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View), new PropertyMetadata(null, (d, e) => Show(d)));

        public static readonly DependencyProperty ContextProperty = DependencyProperty.RegisterAttached(
            "Context", typeof(object), typeof(View), new PropertyMetadata(null, (d, e) => Show(d)));

        public static object GetModel(DependencyObject d)
        {
            return d.GetValue(ModelProperty);
        }

        public static void SetModel(DependencyObject d, object value)
        {
            d.SetValue(ModelProperty, value);
        }

        public static object GetContext(DependencyObject d)
        {
            return d.GetValue(ContextProperty);
        }

        public static void SetContext(DependencyObject d, object value)
        {
            d.SetValue(ContextProperty, value);
        }

        /// <summary>Puts the model's view, bound to the model, into the host (a text or an element is shown as it is).</summary>
        private static void Show(DependencyObject target)
        {
            var host = target as ContentControl;
            if (host == null)
                return;
            var model = GetModel(target);
            if (model == null || model is string || model is UIElement || model.GetType().IsValueType)
            {
                host.Content = model;
                return;
            }
            var context = GetContext(target);
            var view = ViewLocator.LocateForModel(model, context);
            // A view kept by its model leaves the host that showed it before.
            var previousHost = view is FrameworkElement ? ((FrameworkElement)view).Parent as ContentControl : null;
            if (previousHost != null && previousHost != host)
                previousHost.Content = null;
            ViewModelBinder.Bind(model, view, context);
            host.Content = view;
        }
    }
}
