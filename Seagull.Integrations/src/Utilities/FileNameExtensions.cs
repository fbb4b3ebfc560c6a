using System.Text;

namespace Seagull.Integrations.Utilities
{
    public static class FileNameExtensions
    {
        /// <summary>
        /// Writes each character a file name can't hold as "&amp;#XX;" (its uppercase hex code), e.g. "a:b" gives
        /// "a&amp;#3A;b", the form the management console uses for its plan files. Null gives "".
        /// </summary>
        public static string EscapeFilenameChars(this string filename)
        {
            StringBuilder result = new StringBuilder();
            foreach (char c in filename ?? string.Empty)
            {
                result.Append("\"*/:<>?\\|".IndexOf(c) >= 0 ? string.Format("&#{0:X2};", (int)c) : c.ToString());
            }
            return result.ToString();
        }
    }
}
