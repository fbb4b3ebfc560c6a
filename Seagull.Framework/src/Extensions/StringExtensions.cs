#region Usings

// system

using System.IO;
using System;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using System.ComponentModel;

#endregion

namespace Seagull.Framework.Extensions
{
    /// <summary>
    /// Extends the String class.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Determines whether this instance contains a specified string when searching with a
        /// specified comparison option.
        /// </summary>
        /// <param name="source">
        /// The source string.
        /// </param>
        /// <param name="toCheck">
        /// The sought string.
        /// </param>
        /// <param name="comp">
        /// A string comparison option.
        /// </param>
        /// <returns>
        /// True if the instance string contains the specified string; otherwise false.
        /// </returns>
        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            // A null source or a null sought string gives false instead of throwing.
            if (source == null || toCheck == null) return false;
            return source.IndexOf(toCheck, comp) >= 0;
        }

        public static byte[] ToByteArray(this string obj)
        {
            if (obj == null)
            {
                return new byte[0];
            }

            // Two bytes per char, copied as raw UTF-16 code units in memory order with no encoding
            // step. Example: "AB" gives 4 bytes.
            byte[] stringBytes = new byte[obj.Length * sizeof(char)];
            System.Buffer.BlockCopy(obj.ToCharArray(), 0, stringBytes, 0, stringBytes.Length);
            return stringBytes;
        }

        public static string FromByteArray(this byte[] value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // The inverse of ToByteArray: each pair of bytes becomes one char.
            char[] chars = new char[value.Length / sizeof(char)];
            System.Buffer.BlockCopy(value, 0, chars, 0, value.Length);
            return new string(chars);
        }

        /// <summary>
        /// Converts the text to T with T's type converter, reading it culture-invariantly: "1.5",
        /// "true", a GUID, an enum member name.
        /// </summary>
        public static T ChangeType<T>(this string value)
        {
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
        }

        /// <summary>
        /// Returns a string with all escape sequences replaced by their unescape counterparts.
        /// See: http://msdn.microsoft.com/en-us/library/aa691319.aspx
        /// or:
        /// http://msdn.microsoft.com/en-us/library/1ef807tx(v=vs.100).aspx
        /// or:
        /// http://www.regular-expressions.info/charclass.html
        /// </summary>
        public static string Unescape(this string stringIn)
        {
            if (String.IsNullOrEmpty(stringIn))
                return stringIn;

            StringBuilder stringOut = new StringBuilder(stringIn.Length);

            for (int pos = 0; pos < stringIn.Length; pos++)
            {
                char thisChar = stringIn[pos];
                // '\0' stands for "no next character", so a trailing backslash falls to the
                // default case and is kept.
                char nextChar = pos < stringIn.Length - 1 ? stringIn[pos + 1] : '\0';

                if (thisChar != '\\')
                    stringOut.Append(thisChar);
                else
                    switch (nextChar)
                    {
                        // A doubled backslash yields one backslash and skips the second, so the
                        // second cannot start another escape.
                        case '\\':
                            stringOut.Append(nextChar);
                            pos++;
                            break;
                        case '0': // null
                            stringOut.Append('\0');
                            pos++;
                            break;
                        case 'a': // alert
                            stringOut.Append('\a');
                            pos++;
                            break;
                        case 'b': // backspace
                            stringOut.Append('\b');
                            pos++;
                            break;
                        case 'f': // form feed
                            stringOut.Append('\f');
                            pos++;
                            break;
                        case 'n': // line feed
                            stringOut.Append('\n');
                            pos++;
                            break;
                        case 'r': // carriage return
                            stringOut.Append('\r');
                            pos++;
                            break;
                        case 't': // horizontal tab
                            stringOut.Append('\t');
                            pos++;
                            break;
                        case 'v': // vertical tab
                            stringOut.Append('\v');
                            pos++;
                            break;
                        case 'u': // UTF-8 escape sequence
                        case 'x':
                            int maxLen = nextChar == 'x' ? 2 : 4; // Hex sequence length.
                            int strOffset = pos + 2;

                            // A sequence that is too short, or not all hex, keeps the backslash.
                            // The letter and digits after it are copied as plain characters on
                            // later passes.
                            if (strOffset + maxLen > stringIn.Length)
                            {
                                stringOut.Append(thisChar);
                                break;
                            }

                            var codeMatch = new Regex(string.Format("[0-9a-fA-F]{{{0}}}", maxLen));
                            Match m = codeMatch.Match(stringIn, strOffset, maxLen);
                            if (!m.Success)
                            {
                                stringOut.Append(thisChar);
                                break;
                            }

                            var unicodeVal = (char)int.Parse(m.Value, NumberStyles.HexNumber);
                            stringOut.Append(unicodeVal);
                            // Skips the letter and the digits; the loop's own increment adds the
                            // last step. Example: "\x41" at pos 0 appends 'A' and continues at pos
                            // 4.
                            pos += maxLen + 1;
                            break;

                        // The sequences below are reserved characters for regular expressions.
                        // C# does not throw a runtime exception when trying to escape these characters.
                        // So the original strings are returned.
                        case 'o':
                        case 'p':
                        case 'q':
                        case 's':
                        case 'w':
                        // Any other escape, including the letters listed above, leaves the
                        // backslash and the letter as written.
                        default:
                            stringOut.Append(thisChar);
                            break;
                    }
            }
            return stringOut.ToString();
        }

        /// <summary>
        /// Extracts all escape hexadecimal constants from a string and replaces them with their
        /// equivalent characters.
        /// See: http://msdn.microsoft.com/en-us/library/aa691319.aspx
        /// Techniques.
        /// This does not totally unescape a string, it is mostly useful for unescaping 
        /// characters that might not be printable.
        /// </summary>
        public static string UnescapeHexCharacters(this string stringIn)
        {
            if (String.IsNullOrEmpty(stringIn))
                return stringIn;

            StringBuilder stringOut = new StringBuilder(stringIn.Length);

            for (int pos = 0; pos < stringIn.Length; pos++)
            {
                char thisChar = stringIn[pos];
                char nextChar = pos < stringIn.Length - 1 ? stringIn[pos + 1] : '\0';

                if (thisChar != '\\')
                    stringOut.Append(thisChar);
                else
                    switch (nextChar)
                    {
                        case '\\':
                            stringOut.Append(nextChar);
                            pos++;
                            break;
                        case 'u': // UTF-8 escape sequence
                        case 'x':
                            int maxLen = nextChar == 'x' ? 2 : 4; // Hex sequence length.
                            int strOffset = pos + 2;

                            if (strOffset + maxLen > stringIn.Length)
                            {
                                stringOut.Append(thisChar);
                                break;
                            }

                            var codeMatch = new Regex(string.Format("[0-9a-fA-F]{{{0}}}", maxLen));
                            Match m = codeMatch.Match(stringIn, strOffset, maxLen);
                            if (!m.Success)
                            {
                                stringOut.Append(thisChar);
                                break;
                            }

                            var unicodeVal = (char)int.Parse(m.Value, NumberStyles.HexNumber);
                            stringOut.Append(unicodeVal);
                            pos += maxLen + 1;
                            break;

                        default:
                            stringOut.Append(thisChar);
                            break;
                    }
            }
            return stringOut.ToString();
        }

        /// <summary>
        /// Split the string into separate elements based on the whitespace delimiter.
        /// </summary>
        /// <param name="inputString">The string to process.</param>
        /// <returns>Returns a string collection of elements.</returns>
        public static IEnumerable<string> SplitByWhitespace(this string inputString)
        {
            bool isQuoted = false;
            // The quote flag carries over between characters, so whitespace between double quotes
            // does not split and the quotes stay in the token. Example: a "b c"  d gives a, "b c"
            // and d. Empty pieces from repeated spaces are dropped.
            return Split(inputString,
                oneChar =>
                {
                    if (oneChar == '\"')
                    {
                        isQuoted = !isQuoted;
                    }
                    return !isQuoted && char.IsWhiteSpace(oneChar);
                }).Select(x => x).Where(x => !string.IsNullOrWhiteSpace(x));
        }

        /// <summary>
        /// Split the string into separate elements, based on a delimiter function.
        /// </summary>
        /// <param name="inputString">The string to process.</param>
        /// <param name="delimiter">The function used to detemine the delimiter.</param>
        /// <returns>Returns a string collection of elements.</returns>
        public static IEnumerable<string> Split(this string inputString, Func<char, bool> delimiter)
        {
            int startIndex = 0;
            // This is lazy and runs only when enumerated. It always yields one more piece than the
            // delimiters found, empty pieces included. Example: "a,,b" split on ',' gives "a", ""
            // and "b".
            for (var i = 0; i < inputString.Length; i++)
            {
                if (delimiter(inputString[i]))
                {
                    yield return inputString.Substring(startIndex, i - startIndex);
                    startIndex = i + 1;
                }
            }
            yield return inputString.Substring(startIndex);
        }


        /// <summary>
        /// Indicate if there are double quotes delimiters in the string.
        /// </summary>
        /// <param name="inputString">The string to process.</param>
        /// <returns>true if the string is quoted, otherwise false.</returns>
        public static bool IsDoubleQuoted(this string inputString)
        {
            // Needs at least two characters with a quote at each end. '.' does not match a
            // newline, so multi-line text returns false.
            var unquoteRegex = new Regex("^\".*\"$", RegexOptions.Compiled);
            return unquoteRegex.IsMatch(inputString);
        }

        /// <summary>
        /// Removes the double quotes delimiters from the string.
        /// </summary>
        /// <param name="inputString">The string to process.</param>
        /// <returns>Input string without quotes, if present.</returns>
        public static string RemoveDoubleQuotes(this string inputString)
        {
            var unquoteRegex = new Regex("^\"(.*)\"$", RegexOptions.Compiled);
            if (!inputString.IsDoubleQuoted())
            {
                return inputString;
            }
            // Only the outermost pair of quotes is removed; any quotes inside stay.
            return unquoteRegex.Replace(inputString, "$1");
        }

        public static string Zip(this string text)
        {
            // The output is base64 of a 4-byte uncompressed length followed by the gzip data. The
            // length counts UTF-8 bytes, not chars.
            byte[] uncompressedBuffer = UTF8Encoding.UTF8.GetBytes(text);

            //Create the stream to compress to
            MemoryStream ms = new MemoryStream();
            // leaveOpen keeps ms usable afterwards. The GZipStream must be disposed before ms is
            // read, so that its final block and trailer are written.
            using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress, true))
                gz.Write(uncompressedBuffer, 0, uncompressedBuffer.Length);

            ms.Position = 0;

            byte[] compressedBuffer = new byte[ms.Length];
            ms.Read(compressedBuffer, 0, compressedBuffer.Length);

            byte[] zippedBuffer = new byte[compressedBuffer.Length + 4];
            Buffer.BlockCopy(compressedBuffer, 0, zippedBuffer, 4, compressedBuffer.Length);
            // BitConverter writes in machine byte order, little-endian on Windows, and UnZip reads
            // the length back the same way.
            Buffer.BlockCopy(BitConverter.GetBytes(uncompressedBuffer.Length), 0, zippedBuffer, 0, 4);

            return Convert.ToBase64String(zippedBuffer);
        }

        public static string UnZip(this string compressedBase64Text)
        {
            byte[] zippedBuffer = Convert.FromBase64String(compressedBase64Text);

            //Create the stream that will recieve the uncompressed bytes
            using (MemoryStream ms = new MemoryStream())
            {
                // The first 4 bytes hold the output size written by Zip; the rest is the gzip
                // data.
                int uncompressedSize = BitConverter.ToInt32(zippedBuffer, 0);
                ms.Write(zippedBuffer, 4, zippedBuffer.Length - 4);

                byte[] uncompressedBuffer = new byte[uncompressedSize];
                ms.Position = 0;

                using (GZipStream gz = new GZipStream(ms, CompressionMode.Decompress))
                {
                    int total = 0, read;
                    while (total < uncompressedBuffer.Length &&
                           (read = gz.Read(uncompressedBuffer, total, uncompressedBuffer.Length - total)) > 0)
                        total += read;
                }

                return UTF8Encoding.UTF8.GetString(uncompressedBuffer);


            }
        }
    }
}
