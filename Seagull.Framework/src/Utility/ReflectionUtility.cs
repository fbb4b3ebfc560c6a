/*
 * Reflection helpers: case-insensitive lookup, get and set of public properties by name, calling
 * an On-prefixed event method by name, and reading an assembly-level attribute.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Seagull.Framework.Utility
{
    public static class ReflectionUtility
    {
        /// <summary>
        /// Returns default(TVal) when no property matches; if the found value has another type, the
        /// cast throws.
        /// </summary>
        public static TVal GetPropertyValue<TObj, TVal>(TObj theObject, string propertyName)
        {
            var pi = GetPropertyByName(theObject, propertyName);
            if (pi == null) return default(TVal);
            return (TVal)pi.GetValue(theObject, null);
        }
        public static bool SetPropertyValue<TObj, TVal>(TObj theObject, TVal theValue, string propertyName)
        {
            var pi = GetPropertyByName(theObject, propertyName);
            if (pi == null) return false;
            pi.SetValue(theObject, theValue, null);
            return true;
        }

        /// <summary>
        /// Matches names ignoring case under the invariant culture and returns the first match in
        /// GetProperties order. The lookup uses the object's runtime type, so a derived object's
        /// properties are found even when TObj is a base type. A null object throws when GetType is
        /// called.
        /// </summary>
        public static PropertyInfo GetPropertyByName<TObj>(TObj theObject, string propertyName)
        {
            var p = theObject.GetType().GetProperties();
            if (p == null || p.Length == 0) return null;
            foreach (var item in p)
            {
                if (string.Equals(propertyName, item.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    return item;
                }
            }
            return null;
        }

        public static bool CompareStringsInvariantIgnore(string s1, string s2)
        {
            return string.Compare(s1, s2, StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        /// <summary>
        /// Calls the method named On plus eventName, public or not, with e as its only argument;
        /// for example, Click calls OnClick(e). Throws ArgumentException when no such method
        /// exists.
        /// </summary>
        public static void FireEvent(object targetObject, string eventName, EventArgs e)
        {
            string eventMethodName = String.Concat("On", eventName);
            var m = targetObject.GetType().GetMethod(eventMethodName, BindingFlags.Instance 
                | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null)
                throw new ArgumentException("Cannot find event thrower named " + eventMethodName);
            m.Invoke(targetObject, new object[] { e });
        }

        /// <summary>
        /// Extension method that returns the first attribute of type T declared on the assembly, or
        /// null when there is none.
        /// </summary>
        public static T GetAssemblyAttribute<T>(this Assembly assembly) where T :Attribute
        {
            object[] attributes = assembly.GetCustomAttributes(typeof(T), false);
            return attributes.OfType<T>().FirstOrDefault();
        }

    }
}
