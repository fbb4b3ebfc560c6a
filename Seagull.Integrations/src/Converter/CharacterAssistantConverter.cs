using System.Globalization;
using System.Text.RegularExpressions;

namespace Seagull.Integrations.Converter
{
    /// <summary>
    /// Turns the control characters that task lists keep in readable form (&lt;CR&gt;, &lt;LF&gt;,
    /// &lt;ESC&gt;, &lt;#13&gt; ...; in XML text also &amp;#13; or &amp;#x0D;) back into the characters.
    /// </summary>
    internal static class CharacterAssistantConverter
    {
        private static readonly string[] _names =
        {
            "NUL", "SOH", "STX", "ETX", "EOT", "ENQ", "ACK", "BEL", "BS", "HT", "LF", "VT", "FF", "CR", "SO", "SI",
            "DLE", "DC1", "DC2", "DC3", "DC4", "NAK", "SYN", "ETB", "CAN", "EM", "SUB", "ESC", "FS", "GS", "RS", "US"
        };

        private static readonly Regex _token = new Regex(@"<(#(?<code>\d{1,3})|(?<name>[A-Z]{2,3}[1-4]?|DEL|TAB))>", RegexOptions.IgnoreCase);
        private static readonly Regex _xmlReference = new Regex(@"&#(x(?<hex>[0-9A-Fa-f]{1,4})|(?<dec>\d{1,5}));");

        /// <summary>Restores &lt;NAME&gt; and &lt;#nnn&gt; tokens; a NUL is restored only when allowNul is set.</summary>
        public static string RestoreControlChars(string text, bool allowNul)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            return _token.Replace(text, m =>
            {
                int code;
                if (m.Groups["code"].Success)
                    code = int.Parse(m.Groups["code"].Value, CultureInfo.InvariantCulture);
                else
                {
                    string name = m.Groups["name"].Value.ToUpperInvariant();
                    code = name == "DEL" ? 127 : name == "TAB" ? 9 : System.Array.IndexOf(_names, name);
                }
                if (code < 0 || code > 255 || (code == 0 && !allowNul))
                    return m.Value;
                return ((char)code).ToString();
            });
        }

        /// <summary>Restores the tokens and, as the text came from XML, its numeric character references.</summary>
        public static string RestoreXmlControlChars(string text, bool allowNul)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            text = _xmlReference.Replace(text, m =>
            {
                int code = m.Groups["hex"].Success
                    ? int.Parse(m.Groups["hex"].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                    : int.Parse(m.Groups["dec"].Value, CultureInfo.InvariantCulture);
                return code == 0 && !allowNul ? m.Value : ((char)code).ToString();
            });
            return RestoreControlChars(text, allowNul);
        }
    }
}
