using System;

namespace Seagull.Librarian.Core.Filter
{
    /// <summary>
    /// The outcome of a listing filter for one item; Published added to Allow lets the item through only
    /// when it is published.
    /// </summary>
    [Flags]
    public enum TestResult
    {
        Allow = 0,
        Deny = 1,
        Published = 2
    }

    /// <summary>An item a listing filter looks at.</summary>
    public class FilterItem
    {
        public FilterItem(VaultItem entity)
        {
            Entity = entity;
        }

        public VaultItem Entity { get; private set; }

        public string Path
        {
            get { return Entity.Path; }
        }
    }

    public class Test
    {
        public readonly Func<FilterItem, TestResult> test;

        public Test(Func<FilterItem, TestResult> test)
        {
            this.test = test;
        }

        /// <summary>Whether the item passes: not denied, and published where that is asked.</summary>
        public bool Passes(VaultItem item)
        {
            TestResult result = test(new FilterItem(item));
            return (result & TestResult.Deny) == 0 && ((result & TestResult.Published) == 0 || item.IsPublished);
        }
    }
}
