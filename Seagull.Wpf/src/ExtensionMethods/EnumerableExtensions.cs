namespace Seagull.Wpf.ExtensionMethods
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class EnumerableExtensions
    {
        /// <summary>The items of a tree, depth first: each item followed by its children's items.</summary>
        public static IEnumerable<T> Flatten<T>(this IEnumerable<T> items, Func<T, IEnumerable<T>> children)
        {
            return items.SelectMany(item => new[] { item }.Concat((children(item) ?? Enumerable.Empty<T>()).Flatten(children)));
        }
    }
}
