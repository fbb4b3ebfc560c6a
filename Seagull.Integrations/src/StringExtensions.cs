using System.Linq;
using Seagull.Framework.Collections;

namespace Seagull.Integrations
{
    /// <summary>
    /// String helpers of the engine.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>True while the text still names a %variable% that no dictionary has replaced.</summary>
        public static bool HasUnresolvedVariables(this string text)
        {
            return DynamicConcurrentDictionary.HasUnresolvedVariables(text);
        }

        public static string RemoveWhitespace(this string text)
        {
            return text == null ? null : new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }
    }
}
