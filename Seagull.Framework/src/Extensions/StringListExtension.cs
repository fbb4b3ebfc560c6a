namespace Seagull.Framework.Extensions
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Provides parameterised string comparison options to the List object.
    /// </summary>
    public static class StringListExtension
    {
        /// <summary>
        /// Determines whether the string List&lt;string&gt; instance contains a specified string.
        /// </summary>
        /// <param name="list">The current List&lt;string&gt; instance.</param>
        /// <param name="item">The sought string item.</param>
        /// <param name="ignoreCase">
        /// Determines whether case is to be ignored true or false.
        /// </param>
        /// <returns>True if the List&lt;string&gt; instance contains the specified vaLue; otherwise false.</returns>
        public static bool Contains(this List<string> list, string item, bool ignoreCase)
        {
            // String.Compare uses the current culture; ignoreCase only decides whether case
            // matters.
            Predicate<string> test = x => (String.Compare(x, item, ignoreCase) == 0);
            return (list.Find(test) != null);
        }

        /// <summary>
        /// Determines whether the key/value List&lt;KeyValuePair&lt;string,string&gt;&gt; instance
        /// matches a specified string.
        /// </summary>
        /// <param name="list">The current List&lt;KeyValuePair&lt;string,string&gt;&gt; instance.</param>
        /// <param name="key">The sought string item.</param>
        /// <param name="ignoreCase">
        /// Determines whether case is to be ignored true or false.
        /// </param>
        /// <returns>The KeyValuePair&lt;string,string&gt; matched; otherwise null.</returns>
        /// <exception cref="T:ArgumentException">
        /// One or more KeyValuePair&lt;string,string&gt; key(s) is/are null
        /// </exception>
        public static KeyValuePair<string, string>? Find(this List<KeyValuePair<string, string>> list, string key, bool ignoreCase)
        {
            // List.Find returns a default pair with a null Key when nothing matches. The key is
            // compared again to tell a real match from that default.
            KeyValuePair<string, string> test = list.Find(pair => (String.Compare(pair.Key, key, ignoreCase) == 0));
            if (String.Compare(key, test.Key, ignoreCase) == 0)
            {
                return test;
            }

            return null;
        }
    }
}
