namespace Seagull.Wpf
{
    using System.Windows;
    using System.Windows.Media;

    public static class WPFHelper
    {
        /// <summary>The element itself or its nearest ancestor of type T in the visual tree; null when there is none.</summary>
        public static T FindVisualParent<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            return element as T;
        }

        /// <summary>The first descendant of type T in the visual tree, depth first; null when there is none.</summary>
        public static T FindVisualChild<T>(DependencyObject element) where T : DependencyObject
        {
            if (element == null)
                return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                T found = child as T ?? FindVisualChild<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
