// Stand-in for DevExpress.Xpf.Core (DevExpress WPF core library, not served): the re-entrancy Locker and the
// visual-tree LayoutHelper the suite calls.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DevExpress.Xpf.Core
{
    /// <summary>A flag that is true only while DoLockedAction runs (nesting counted).</summary>
    public class Locker
    {
        private int _count;

        public bool IsLocked
        {
            get { return _count > 0; }
        }

        public void DoLockedAction(Action action)
        {
            _count++;
            try
            {
                action();
            }
            finally
            {
                _count--;
            }
        }

        public static implicit operator bool(Locker locker)
        {
            return locker != null && locker.IsLocked;
        }
    }
}

namespace DevExpress.Xpf.Core.Native
{
    public static class LayoutHelper
    {
        private static DependencyObject GetParent(DependencyObject element)
        {
            DependencyObject parent = null;
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
                parent = VisualTreeHelper.GetParent(element);
            return parent ?? LogicalTreeHelper.GetParent(element);
        }

        /// <summary>The topmost ancestor of the element (the element itself when it has none).</summary>
        public static DependencyObject FindRoot(DependencyObject element, bool useLogicalTree = false)
        {
            if (element == null)
                return null;
            while (true)
            {
                var parent = useLogicalTree ? LogicalTreeHelper.GetParent(element) : GetParent(element);
                if (parent == null)
                    return element;
                element = parent;
            }
        }

        /// <summary>The element itself or its nearest ancestor of type T.</summary>
        public static T FindParentObject<T>(DependencyObject child) where T : class
        {
            for (var element = child; element != null; element = GetParent(element))
            {
                var found = element as T;
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>Calls the action on the element and each of its visual descendants, parents first.</summary>
        public static void ForEachElement(FrameworkElement root, Action<FrameworkElement> action)
        {
            foreach (var element in Descendants(root))
                action(element);
        }

        /// <summary>The element itself or its first visual descendant of the type.</summary>
        public static FrameworkElement FindElementByType(FrameworkElement root, Type type)
        {
            foreach (var element in Descendants(root))
            {
                if (type.IsInstanceOfType(element))
                    return element;
            }
            return null;
        }

        private static IEnumerable<FrameworkElement> Descendants(FrameworkElement root)
        {
            if (root == null)
                yield break;
            var pending = new Queue<DependencyObject>();
            pending.Enqueue(root);
            while (pending.Count > 0)
            {
                var element = pending.Dequeue();
                var framework = element as FrameworkElement;
                if (framework != null)
                    yield return framework;
                if (!(element is Visual))
                    continue;
                int count = VisualTreeHelper.GetChildrenCount(element);
                for (int i = 0; i < count; i++)
                    pending.Enqueue(VisualTreeHelper.GetChild(element, i));
            }
        }
    }
}

namespace DevExpress.Xpf.Core.DataSources
{
    // The suite only names this namespace in a using line; its data sources live in DevExpress.Data.Linq.
    internal static class NamespaceDeclaration
    {
    }
}
