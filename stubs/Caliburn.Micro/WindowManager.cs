// Stand-in for Caliburn.Micro's window manager: finds a view model's view by name (…ViewModels.XViewModel -> …Views.XView,
// in a context …Views.X.{Context}View), binds it to the model (DataContext plus x:Name conventions, lists and selections
// included), and shows it as a dialog, window or popup.
namespace Caliburn.Micro
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;

    public interface IWindowManager
    {
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);
        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
        void ShowPopup(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    public class WindowManager : IWindowManager
    {
        public virtual bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            return CreateWindow(rootModel, true, context, settings).ShowDialog();
        }

        public virtual void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            CreateWindow(rootModel, false, context, settings).Show();
        }

        public virtual void ShowPopup(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var popup = new Popup { Child = ViewLocator.LocateForModel(rootModel, context), Placement = PlacementMode.MousePoint, AllowsTransparency = true };
            ViewModelBinder.Bind(rootModel, popup.Child, context);
            ApplySettings(popup, settings);
            popup.IsOpen = true;
            popup.CaptureMouse();
            ScreenExtensions.TryActivate(rootModel);
            popup.Closed += (s, e) => ScreenExtensions.TryDeactivate(rootModel, true);
        }

        private Window CreateWindow(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            Execute.InitializeWithDispatcher();
            var view = ViewLocator.LocateForModel(rootModel, context);
            var window = view as Window ?? new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
            ViewModelBinder.Bind(rootModel, window, context);
            if (rootModel is IScreen && BindingOperations.GetBinding(window, Window.TitleProperty) == null)
                window.SetBinding(Window.TitleProperty, "DisplayName");
            var owner = Application.Current == null ? null : Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            if (owner != null && owner != window)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            ApplySettings(window, settings);

            var screen = rootModel as Screen;
            if (screen != null)
                screen.CloseView = result =>
                {
                    if (isDialog)
                        window.DialogResult = result;
                    else
                        window.Close();
                };
            window.Closed += (s, e) =>
            {
                if (screen != null)
                    screen.CloseView = null;
                ScreenExtensions.TryDeactivate(rootModel, true);
            };
            ScreenExtensions.TryActivate(rootModel);
            return window;
        }

        private static void ApplySettings(object target, IDictionary<string, object> settings)
        {
            if (settings == null)
                return;
            foreach (var pair in settings)
            {
                var property = target.GetType().GetProperty(pair.Key);
                if (property == null)
                    continue;
                var value = pair.Value;
                if (value != null && !property.PropertyType.IsInstanceOfType(value))
                    value = Convert.ChangeType(value, property.PropertyType, System.Globalization.CultureInfo.InvariantCulture);
                property.SetValue(target, value, null);
            }
        }
    }

    internal static class ViewLocator
    {
        /// <summary>
        /// The view of a model: a type in the model's assembly named by replacing "ViewModel" with "View" (or dropping "Model");
        /// in a context, ...Views.X.{Context}View or ...Views.X.{Context} for ...ViewModels.XViewModel; else its base class's.
        /// Views without a parameterless constructor come from IoC.
        /// </summary>
        public static UIElement LocateForModel(object model, object context)
        {
            var viewAware = model as IViewAware;
            var existing = viewAware == null ? null : viewAware.GetView(context) as UIElement;
            // A window is made anew each time it is shown (a closed one cannot be shown again).
            if (existing != null && !(existing is Window))
                return existing;
            var modelType = model.GetType();
            Type viewType = null;
            // A model without a view of its own shows the view of its nearest base class that has one.
            for (var type = modelType; type != null && viewType == null; type = type.BaseType)
            {
                var name = type.FullName;
                if (type.IsGenericType)
                    name = name.Substring(0, name.IndexOf('`'));
                var candidates = new List<string> { name.Replace("ViewModel", "View") };
                if (context != null)
                {
                    var root = candidates[0].EndsWith("View") ? candidates[0].Substring(0, candidates[0].Length - "View".Length) : candidates[0];
                    candidates = new List<string> { root + "." + context + "View", root + "." + context };
                }
                else if (name.EndsWith("Model"))
                    candidates.Add(name.Substring(0, name.Length - "Model".Length));
                var assembly = type.Assembly;
                viewType = candidates.Select(n => assembly.GetType(n)).FirstOrDefault(t => t != null && typeof(UIElement).IsAssignableFrom(t));
            }
            if (viewType == null)
                return new TextBlock { Text = "Cannot find view for " + modelType.FullName + "." };
            if (viewType.GetConstructor(Type.EmptyTypes) == null)
                return (UIElement)IoC.GetInstance(viewType, null);
            return (UIElement)Activator.CreateInstance(viewType);
        }
    }

    internal static class ViewModelBinder
    {
        // The model whose conventions a view already carries, so a view shown again is not bound twice.
        private static readonly DependencyProperty BoundModelProperty = DependencyProperty.RegisterAttached(
            "BoundModel", typeof(object), typeof(ViewModelBinder), new PropertyMetadata(null));

        /// <summary>
        /// Sets the view's DataContext and applies the x:Name conventions: an element named like a property binds its main
        /// property to it; a button named like a method calls it (enabled by a Can{Method} property when there is one).
        /// </summary>
        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            var element = view as FrameworkElement;
            if (element == null)
                return;
            element.DataContext = viewModel;
            var viewAware = viewModel as ViewAware;
            if (viewAware != null)
                viewAware.AttachView(element, context);
            if (element.GetValue(BoundModelProperty) == viewModel)
                return;
            element.SetValue(BoundModelProperty, viewModel);
            var type = viewModel.GetType();
            foreach (var named in NamedElements(element).ToList())
            {
                var property = type.GetProperty(named.Name);
                if (property != null && named is ContentControl && !(named is ButtonBase) && IsModel(property.PropertyType))
                {
                    // A content control named like a property that holds a view model shows that model's view (in its View.Context).
                    named.SetBinding(View.ModelProperty, new Binding(named.Name) { Mode = BindingMode.OneWay });
                    continue;
                }
                if (property != null)
                {
                    // A list shows a collection only (an editable combo box named like a text is bound in XAML).
                    var target = named is ItemsControl && (property.PropertyType == typeof(string) || !typeof(System.Collections.IEnumerable).IsAssignableFrom(property.PropertyType))
                        ? null : DefaultProperty(named);
                    if (target != null && BindingOperations.GetBinding(named, target) == null)
                        // Two-way only to a public setter; a text box writes back as it is typed in.
                        named.SetBinding(target, new Binding(named.Name) { Mode = property.GetSetMethod() != null ? BindingMode.TwoWay : BindingMode.OneWay,
                            UpdateSourceTrigger = named is TextBox ? UpdateSourceTrigger.PropertyChanged : UpdateSourceTrigger.Default });
                    var itemsControl = named as ItemsControl;
                    if (itemsControl != null && target == ItemsControl.ItemsSourceProperty)
                        ApplyItemConventions(itemsControl, type, property);
                    continue;
                }
                var method = type.GetMethod(named.Name, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
                var button = named as ButtonBase;
                if (method != null && button != null)
                {
                    button.Click += (s, e) => method.Invoke(viewModel, null);
                    if (type.GetProperty("Can" + named.Name) != null)
                        button.SetBinding(UIElement.IsEnabledProperty, "Can" + named.Name);
                }
            }
        }

        private static bool IsModel(Type type)
        {
            return !type.IsValueType && type != typeof(string) && !typeof(UIElement).IsAssignableFrom(type);
        }

        /// <summary>
        /// A list of models with no item template shows each item through its own view; a selector's selection binds to the
        /// model's Active{Item}, Selected{Item} or Current{Item} property (the list's name made singular), if it has one.
        /// </summary>
        private static void ApplyItemConventions(ItemsControl itemsControl, Type modelType, PropertyInfo property)
        {
            var itemType = property.PropertyType.IsGenericType ? property.PropertyType.GetGenericArguments()[0] : null;
            if (itemsControl.ItemTemplate == null && itemsControl.ItemTemplateSelector == null && string.IsNullOrEmpty(itemsControl.DisplayMemberPath)
                && (itemType == null || !(itemType.IsValueType || itemType == typeof(string))))
            {
                var item = new FrameworkElementFactory(typeof(ContentControl));
                item.SetBinding(View.ModelProperty, new Binding());
                item.SetValue(Control.IsTabStopProperty, false);
                item.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
                itemsControl.ItemTemplate = new DataTemplate { VisualTree = item };
            }
            var selector = itemsControl as Selector;
            if (selector == null || BindingOperations.GetBinding(selector, Selector.SelectedItemProperty) != null)
                return;
            var name = property.Name;
            var singular = name.EndsWith("ies") ? name.Substring(0, name.Length - 3) + "y" : name.TrimEnd('s');
            var selected = new[] { "Active", "Selected", "Current" }.Select(prefix => modelType.GetProperty(prefix + singular)).FirstOrDefault(p => p != null);
            if (selected != null)
                selector.SetBinding(Selector.SelectedItemProperty, new Binding(selected.Name) { Mode = selected.GetSetMethod() != null ? BindingMode.TwoWay : BindingMode.OneWay });
        }

        private static DependencyProperty DefaultProperty(FrameworkElement element)
        {
            if (element is TextBox) return TextBox.TextProperty;
            if (element is TextBlock) return TextBlock.TextProperty;
            if (element is ToggleButton) return ToggleButton.IsCheckedProperty;
            if (element is ItemsControl) return ItemsControl.ItemsSourceProperty;
            if (element is ContentControl) return ContentControl.ContentProperty;
            if (element is RangeBase) return RangeBase.ValueProperty;
            return null;
        }

        private static IEnumerable<FrameworkElement> NamedElements(DependencyObject root)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
            {
                var element = child as FrameworkElement;
                if (element != null && !string.IsNullOrEmpty(element.Name))
                    yield return element;
                if (!(child is UserControl))
                    foreach (var nested in NamedElements(child))
                        yield return nested;
            }
        }
    }
}
