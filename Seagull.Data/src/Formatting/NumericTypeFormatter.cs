using System.Globalization;

namespace Seagull.Data.Formatting
{
    public enum NumericType
    {
        Standard,
        Currency,
        Percentage
    }

    public enum NumericPrecisionType
    {
        Unlimited,
        LimitedTo,
        Maximum
    }

    /// <summary>How a number data source is shown: its kind, decimals, separators and the culture's patterns.</summary>
    public class NumericTypeFormatterSettings
    {
        public NumericTypeFormatterSettings()
        {
            DecimalPlaces = 2;
            LeadingZero = true;
            GroupSeparator = true;
            CultureID = CultureInfo.InvariantCulture.LCID;
        }

        public NumericType Type { get; set; }
        public NumericPrecisionType Precision { get; set; }
        public int DecimalPlaces { get; set; }
        public bool LeadingZero { get; set; }
        public bool GroupSeparator { get; set; }
        public int NegativePattern { get; set; }
        public int PositivePattern { get; set; }
        public int CultureID { get; set; }
    }

    public static class DateTimeTypeFormatter
    {
        /// <summary>
        /// True when the pattern holds one of the specifier characters outside quoted literals and escapes.
        /// </summary>
        public static bool PatternContainsSpecifier(string pattern, string specifiers)
        {
            if (string.IsNullOrEmpty(pattern))
                return false;
            char quote = '\0';
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '\'' || c == '"')
                    quote = c;
                else if (c == '\\')
                    i++;
                else if (specifiers.IndexOf(c) >= 0)
                    return true;
            }
            return false;
        }
    }
}
