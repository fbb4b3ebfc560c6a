using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TorraTia.Utility
{
    /// <summary>
    /// Debug prompt utility class
    /// </summary>
    static class QueryPromptUtility
    {
        /// <summary>
        /// Prefix for all prompt query string entries
        /// </summary>
        public const String QueryPrefix = "?";

        #region RegEx syntax
        // Query prompt pattern
        // \{0} is the prompt name
        // [{1}{2}\s] lists delimiter chars (quote, wildcard, whitespace)
        private const string QueryPromptPattern = @"\{0}([{1}{2}\s]|$)";

        // Replacement pattern {0} is the passed user string
        // the $1 captures the character following quote|wildcard|NL if not captured autoreplacement strips it
        private const string ReplacementPattern = "{0}$1";

        // Finds named prompts in the query
        private const string PromptDetector = @"\?([\w-]+)";
        #endregion RegEx syntax

        #region API
        /// <summary>
        /// Qualify a plain name
        /// </summary>
        /// <param name="name">the plain name</param>
        /// <returns>the plain name, prefixed with the prompt QueryPrefix</returns>
        public static String MakePrompt(String name)
        {
            // do not qualify garbage
            if (String.IsNullOrWhiteSpace(name)) return name;
            // For example "Lot" becomes "?Lot".
            return QueryPrefix + name;
        }

        /// <summary>
        /// Removes all qualification from a name so it can be presented to the user
        /// </summary>
        /// <param name="name">the name to unqualify</param>
        /// <returns>the unqualified name</returns>
        public static String ToBtPrompt(String name)
        {
            if (String.IsNullOrWhiteSpace(name)) return name;
            // Names without the prefix come back unchanged, so calling this on an unqualified name
            // is harmless.
            if (!name.StartsWith(QueryPrefix)) return name;
            return name.Substring(QueryPrefix.Length);
        }

        /// <summary>
        /// Substitutes the named prompt token with the user's input
        /// </summary>
        /// <param name="filter">The current filter</param>
        /// <param name="promptName">The prompt token name</param>
        /// <param name="value">The user input</param>
        /// <param name="wildCard">The wild card text</param>
        /// <param name="quote">the quote text</param>
        /// <returns>a new filter prompt substituted for the token</returns>
        public static String SubstitutePrompt(String filter, String promptName, String value, String quote, string wildCard)
        {
            // Returns null, not the original filter, when any argument is blank.
            if (String.IsNullOrWhiteSpace(filter) ||
                String.IsNullOrWhiteSpace(promptName) ||
                String.IsNullOrWhiteSpace(value) ||
                String.IsNullOrWhiteSpace(quote) ||
                String.IsNullOrWhiteSpace(wildCard)) return null;

            // search for the specified prompt token
            String matchExpr = String.Format(QueryPromptPattern,
                promptName,   // the prompt name
                quote,        // any quote characters to treat as a delimiter
                wildCard);    // any wild cards to treat as a delimiter

            // replace it with the user's value # see notes above regarding the quote being included in the match
            String replace = String.Format(ReplacementPattern,
                value);
            // Example: with promptName "?Lot", quote "'" and wildCard "%", "WHERE A = '?Lot'"
            // becomes "WHERE A = '42'". The name is not regex-escaped beyond its first character,
            // and the delimiter group stops "?Lot" from matching inside "?LotNo". The value is not
            // escaped either, so a "$" in it is read as a substitution token.
            return Regex.Replace(filter, matchExpr, replace);
        }


        /// <summary>
        /// A shortcut for testing if the element could possibly be a prompt element
        /// </summary>
        /// <param name="item">the query element to test</param>
        /// <returns>true if it may be a prompt element, false it definitely isn't</returns>
        public static bool MightHavePrompt(string item)
        {
            if (String.IsNullOrWhiteSpace(item)) return false;
            // Any "?" counts, including one inside a literal, so a true result only means a prompt
            // is possible.
            return item.Contains(QueryPrefix);
        }

        /// <summary>
        /// Returns a name-only list of any qualified names in the filter
        /// </summary>
        /// <param name="filter">the filter to search for prompts</param>
        public static List<String> ListPrompts(String filter)
        {
            // no filter no prompts
            if (String.IsNullOrWhiteSpace(filter)) return null;
            // default prompt list is null
            List<String> prompts = null;
            // Examine all the matches
            for (Match m = _promptRegex.Match(filter); m != null && m.Success; m = m.NextMatch())
            {
                // create a list
                if (prompts == null) prompts = new List<string>();
                // don't just blindly add it - we may have matched a sub-pattern twice
                if (!prompts.Contains(m.Value)) prompts.Add(m.Value);
            }
            // Returns null, not an empty list, when there is no match. The names keep their "?"
            // prefix and appear in order of first occurrence.
            return prompts;
        }
        #endregion API

        /// <summary>
        /// Declared after the constant it uses; this is fine because a const is compiled in, not
        /// read at run time.
        /// </summary>
        private static Regex _promptRegex = new Regex(PromptDetector);
    }
}
