#region Usings

// system

using System.Linq.Expressions;

#endregion

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Provides some misc functions for working with properties.
    /// </summary>
    public static class PropertyUtility
    {
        /// <summary>
        /// Resolves the name of a property based on a lambda expression.
        /// </summary>
        /// <typeparam name="T">The property type.</typeparam>
        /// <param name="expr">The expression.</param>
        /// <returns>the name of the property</returns>
        public static string GetPropertyName<T>(Expression<System.Func<T>> expr)
        {
            // Only a member access body, such as () => Name or () => item.Count, yields a name,
            // and fields count too. Any other body, such as a method call, returns null.
            var body = expr.Body as MemberExpression;
            if (body != null)
            {
                return body.Member.Name;
            }

            return null;
        }
    }
}
