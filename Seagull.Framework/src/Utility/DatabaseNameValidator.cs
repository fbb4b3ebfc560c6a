/*
 * Accepts a database name only if it is 0 to 123 word characters or listed symbols and contains no
 * doubled '#', '@' or '_'.
 */
using System.Text.RegularExpressions;

namespace Seagull.Framework.Utility
{
    public static class DatabaseNameValidator
    {
        private static readonly string _validSpecialChars = @"\$\#_\-\+\!\%\&\@";
        private static readonly Regex _validDBFormatExpression = new Regex(@"^[\w" + _validSpecialChars + @"]{0,123}$");
        private static readonly Regex _invalidDBNameFormatExpression = new Regex(@"\#{2}|\@{2}|_{2}");

        public static string ValidSpecialChars
        {
            get
            {
                return _validSpecialChars;
            }
        }

        public static bool IsValid(string databaseName)
        {
            // An empty name passes, while null throws from IsMatch.
            return _validDBFormatExpression.IsMatch(databaseName) && !_invalidDBNameFormatExpression.IsMatch(databaseName);
        }

    }
}
