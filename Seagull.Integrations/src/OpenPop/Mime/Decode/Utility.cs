using System;
using System.Collections.Generic;

namespace OpenPop.Mime.Decode
{
    /// <summary>
    /// Non-public utility class containing the helper methods used for decoding MIME messages.
    /// </summary>
    internal static class Utility
    {
        /// <summary>
        /// Helper function for doing unquote and trimming at the same time.
        /// </summary>
        /// <param name = "text">The text to unquote. Can not be null.</param>
        /// <returns>The text unquoted.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="text"/> is null this exception is thrown.</exception>
        public static string RemoveQuotesIfAny(string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            // Both the first and last characters must be quotes, so a lone quote is returned
            // unchanged and "\"\"" becomes empty. Only one outer pair is removed.
            if (text.Length > 1 && text[0] == '\"' && text[text.Length - 1] == '\"')
            {
                return text.Substring(1, text.Length - 2);
            }

            return text;
        }  

        /// <summary>
        /// Splits a string on a char if the char is not inside quotes, which are double quotation <c>""</c> signs.
        /// For instance, the string <c>"content-type: multipart/alternative; boundary=";;"ABCDEFG;HIJKlmop"</c> would
        /// be split into <c>"content-type: multipart/alternative</c> and <c>boundary=";;"ABCDEFG;HIJKLmop"</c> if
        /// split on the char <c>;</c> because the last one is inside <c>""</c>. This function is used to split headers,
        /// because some values might be quoted, and this might contain chars that are to be considered quoted. This
        /// function respects that.
        /// </summary>
        /// <param name = "input">The string to split.</param>
        /// <param name = "toSplitAt">The char to split at.</param>
        /// <returns>A list of strings with the string split at the appropriate places.</returns>
        public static List<string> SplitStringWithCharNotInsideQuotes(string input, char toSplitAt)
        {
            var ret = new List<string>();

            int start = 0;
            bool inQuotes = false;

            // A null input throws NullReferenceException here.
            char[] chars = input.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                char c = chars[i];

                // Every double quote toggles the state, and there is no escape handling. An
                // unbalanced quote keeps the rest of the string unsplit.
                if (c == '\"')
                {
                    inQuotes = !inQuotes;
                }

                // Adjacent separators produce empty entries. For example, "a;;b" gives "a", "",
                // "b".
                if (c == toSplitAt && !inQuotes)
                {
                    int length = i - start;
                    ret.Add(input.Substring(start, length));
                    start = i + 1;
                }
            }

            // The last segment is always added, so the result is never empty. An empty input gives
            // one empty string, and "a;" gives "a" and "".
            ret.Add(input.Substring(start, input.Length - start));

            return ret;
        }
    }
}
