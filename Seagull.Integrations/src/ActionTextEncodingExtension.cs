/*
 * Converts between integer code pages, the ActionTextEncoding enum and System.Text.Encoding
 * objects. The Default member stands for the platform's Encoding.Default, and every other member's
 * numeric value is used directly as a code page.
 */
using System;
using System.Text;
using Seagull.Integrations.Properties;

namespace Seagull.Integrations
{
    public static class ActionTextEncodingExtension
    {
        /// <summary>
        /// Codepage number to ActionTextEncoding
        /// </summary>
        /// <param name="codepage"></param>
        /// <returns></returns>
        public static ActionTextEncoding ToActionTextEncoding(this int codepage)
        {
            // Enum.IsDefined only matches a defined member value, so a code page with no matching
            // member throws rather than yielding an unnamed enum value.
            if (Enum.IsDefined(typeof(ActionTextEncoding), codepage))
            {
                return (ActionTextEncoding)codepage;
            }
            throw new ArgumentException(string.Format(Resources.Msg_TextEncoding_Unsupported_CodePage,codepage));
        }

        /// <summary>
        /// Convert ActionTextEncoding to codepage number
        /// </summary>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public static int ToCodePage(this ActionTextEncoding encoding)
        {
            // Default's own numeric value is never used as a code page; it resolves to
            // Encoding.Default's code page when called.
            if(encoding == ActionTextEncoding.Default)
            {
                return Encoding.Default.CodePage;
            }
            return (int)encoding;
        }

        public static Encoding ToSystemTextEncoding(this ActionTextEncoding encoding)
        {
            if(encoding == ActionTextEncoding.Default)
            {
                return Encoding.Default;
            }
            // GetEncoding throws if the platform does not support this code page.
            return Encoding.GetEncoding((int)encoding);
        }
    }
}
