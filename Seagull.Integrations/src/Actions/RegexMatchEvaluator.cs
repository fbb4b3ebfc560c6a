using System;
using System.Text.RegularExpressions;
using Seagull.Framework.Serialization;
using Seagull.Integrations.Properties;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// Represents a helper class for ConvertEditAction.
    /// </summary>
    internal class RegexMatchEvaluator
    {
        #region public enum InsertType

        /// <summary>
        /// Represents the choice of insert type.
        /// </summary>
        public enum InsertType
        {
            /// <summary>
            /// Insert text before the marched text.
            /// </summary>
            InsertBefore,

            /// <summary>
            /// Insert text after the marched text.
            /// </summary>
            InsertAfter,

            // The names callers use.
            Before = InsertBefore,
            After = InsertAfter
        }

        #endregion

        /// <summary>
        /// Gets or sets the text to replace in the matched text.
        /// </summary>
        public static string ReplaceText { get; set; }


        /// <summary>
        /// Gets or sets the insert type.
        /// </summary>
        public static InsertType Type { get; set; }


        /// <summary>
        /// Defines a method that can be used to replace the current matched substring of a regular expression match.
        /// </summary>
        /// <returns>
        /// The <see cref="T:System.String"/> to use as the replacement.
        /// </returns>
        /// <param name="matchResult">The current match to modify.</param>
        public static string Insert(Match matchResult)
        {
            // The settings are static and shared by every caller, so concurrent edits that use
            // different texts or insert types interfere with each other.
            string replaceText = string.Empty;
            try
            {
                // A null or badly escaped ReplaceText leaves replaceText empty, so the match is
                // returned unchanged instead of throwing.
                replaceText = Regex.Unescape(ReplaceText);
            }
            catch (ArgumentNullException)
            {                
            }
            catch (ArgumentException)
            {
            }

            if (Type == InsertType.InsertBefore)
            {
                return replaceText + matchResult.Value;
            }

            if (Type == InsertType.InsertAfter)
            {
                return matchResult.Value + replaceText;
            }

            // An insert type outside the two known values replaces the match with an empty string,
            // which deletes it.
            return string.Empty;
        }
    }
}
