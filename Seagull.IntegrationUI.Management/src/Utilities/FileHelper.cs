/*
 * Maps the nine characters '"', '*', '/', ':', '<', '>', '?', '\' and '|' to five-character
 * escapes of the form "&#XX;" and back, so any text can be used as a file name and then recovered.
 * EscapeFilenameChars walks the input once and substitutes each of those characters, and
 * UnEscapeFilenameChars scans for the same sequences and restores them, copying all other text
 * unchanged. The two methods share no state but must agree on one table of escapes.
 */
namespace Seagull.IntegrationUI.Management.Utilities
{
    public class FileHelper
    {
        public static string EscapeFilenameChars(string filename)
        {
            // Null and empty input both give an empty string, never null.
            if (string.IsNullOrEmpty(filename)) return "";

            string retVal = string.Empty;

            // Each character is appended either as itself or as its escape, so each escaped
            // character adds four to the length, e.g. "a:b" becomes "a&#3A;b".
            foreach (var c in filename)
            {
                switch (c)
                {
                    case '"':
                        retVal += "&#22;";
                        break;
                    case '*':
                        retVal += "&#2A;";
                        break;
                    case '/':
                        retVal += "&#2F;";
                        break;
                    case ':':
                        retVal += "&#3A;";
                        break;
                    case '<':
                        retVal += "&#3C;";
                        break;
                    case '>':
                        retVal += "&#3E;";
                        break;
                    case '?':
                        retVal += "&#3F;";
                        break;
                    case '\\':
                        retVal += "&#5C;";
                        break;
                    case '|':
                        retVal += "&#7C;";
                        break;
                    // Every character not listed above, '&' and '#' included, is copied as it
                    // stands.
                    default:
                        retVal += c;
                        break;
                }
            }
            return retVal;
        }

        public static string UnEscapeFilenameChars(string validFileName)
        {
            // As with escaping, null and empty input give an empty string.
            if (string.IsNullOrEmpty(validFileName)) return "";

            string retVal = string.Empty;
            var length = validFileName.Length;

            // Inside a recognised escape i is advanced by 4, so with the loop's own i++ all five
            // characters are consumed and only the restored character is appended.
            for (var i = 0; i < length; i++)
            {
                var c = validFileName[i];

                // Every escape is exactly five characters. The i <= length - 5 bound keeps index i
                // + 4 within the string. Only the uppercase hex digits produced by
                // EscapeFilenameChars are recognised, so "&#3a;" stays as written.
                if (i <= length - 5 && c == '&' && validFileName[i + 1] == '#' && validFileName[i + 4] == ';')
                {
                    // If '&', '#' and ';' sit in place but the two middle characters match no
                    // entry, c stays '&' and i is unchanged, so the sequence is copied literally
                    // one character at a time; "&#41;" stays as written.
                    if (validFileName[i + 2] == '2')
                    {
                        if (validFileName[i + 3] == '2')
                        {
                            c = '"';
                            i += 4;
                        }
                        else if (validFileName[i + 3] == 'A')
                        {
                            c = '*';
                            i += 4;
                        }
                        else if (validFileName[i + 3] == 'F')
                        {
                            c = '/';
                            i += 4;
                        }
                    }
                    else if (validFileName[i + 2] == '3')
                    {
                        if (validFileName[i + 3] == 'A')
                        {
                            c = ':';
                            i += 4;
                        }
                        else if (validFileName[i + 3] == 'C')
                        {
                            c = '<';
                            i += 4;
                        }
                        else if (validFileName[i + 3] == 'E')
                        {
                            c = '>';
                            i += 4;
                        }
                        else if (validFileName[i + 3] == 'F')
                        {
                            c = '?';
                            i += 4;
                        }
                    }
                    else if (validFileName[i + 2] == '5')
                    {
                        if (validFileName[i + 3] == 'C')
                        {
                            c = '\\';
                            i += 4;
                        }
                    }
                    else if (validFileName[i + 2] == '7')
                    {
                        if (validFileName[i + 3] == 'C')
                        {
                            c = '|';
                            i += 4;
                        }
                    }
                }
                // Trace for "a&#3A;b": at i = 1 the escape matches, c becomes ':' and i becomes 5,
                // then i++ reaches 'b', giving "a:b".
                retVal += c;
            }
            return retVal;
        }
    }
}
