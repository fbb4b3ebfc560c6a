using System.Text;
using System.Text.RegularExpressions;

namespace Seagull.Framework.Utility
{
    public static class StringUtility
    {
        /// <summary>
        /// Compares two strings by the invariant culture, ignoring case; two nulls are equal.
        /// Called as StringUtility.EqualInvariantCultureIgnoreCase(a, b) or a.EqualInvariantCultureIgnoreCase(b).
        /// </summary>
        public static bool EqualInvariantCultureIgnoreCase(this string first, string second)
        {
            return string.Equals(first, second, System.StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNotNullOrEmpty(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Turns a file-name wildcard into an anchored regular expression: * matches any run of
        /// characters, ? one character, everything else itself. "*.txt" gives "^.*\.txt$". Null and
        /// empty patterns are returned as they are.
        /// </summary>
        public static string WildcardToRegexPattern(string wildcard)
        {
            if (string.IsNullOrEmpty(wildcard))
                return wildcard;
            return "^" + Regex.Escape(wildcard).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
        }

        /// <summary>
        /// Changes the letter of every hex escape from one delimiter to another, such as \x0041 to
        /// \u0041. An escaped backslash (\\) is kept, so \\x stays as written.
        /// </summary>
        public static string ReplaceHexDelimiter(string text, char oldDelimiter, char newDelimiter)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var result = new StringBuilder(text);
            for (int i = 0; i < result.Length - 1; i++)
            {
                if (result[i] != '\\')
                    continue;
                if (result[i + 1] == oldDelimiter)
                    result[i + 1] = newDelimiter;
                i++;
            }
            return result.ToString();
        }

        /// <summary>
        /// A hash of the text that is the same in every process, runtime and machine, unlike
        /// string.GetHashCode.
        /// </summary>
        public static int CalcHashCode(string text)
        {
            int hash = 0;
            foreach (char c in text)
                hash = unchecked(hash * 31 + c);
            return hash;
        }
    }
}
