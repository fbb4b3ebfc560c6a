using System.Windows;
using System.Windows.Media;

namespace Seagull.IntegrationUI.Management.Utilities
{
    internal static class VisualTreeHelperEx
    {
        /// <summary>
        /// Depth-first search below parent; parent itself is not tested. Returns the first T whose
        /// Name matches, or the first T of any name when childName is null or empty, and null if
        /// none is found. Only visual children are searched, so elements that are not yet loaded or
        /// templated are not found.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            T foundChild = null;

            //Count the number of visual children associated
            //with the parent dependency object.
            int childCount = VisualTreeHelper.GetChildrenCount(parent);

            for (int I = 0; I < childCount; I++)
            {
                //For each child, get the child from the parent.
                DependencyObject child = VisualTreeHelper.GetChild(parent, I);

                //Is this child of the requested type?
                T childType = child as T;
                if (childType != null)
                {
                    if (string.IsNullOrEmpty(childName))
                    {
                        foundChild = (T)child;
                        break;
                    }

                    //Should we inspect the properties of this child?
                    //Childname is filled, so let's get the name of the
                    //child.
                    FrameworkElement element = child as FrameworkElement;
                    // A T with another name falls through and has its own children searched as
                    // well.
                    if (element != null && element.Name == childName)
                    {
                        foundChild = (T)child;
                        break;
                    }

                }

                //If a child wasn't found, then continue
                //to recurse the visual tree to find the 
                //next match.
                foundChild = FindChild<T>(child, childName);

                if (foundChild != null)
                    break;
            }

            return foundChild;
        }
    }
}
