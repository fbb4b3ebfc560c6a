using System;
using System.Text;

using BarTender.Services.Integrations.Properties;

namespace BarTender.Services.Integrations
{
    public static class ActionTextEncodingExtension
    {
        /// <summary>
        /// Converts the System.Int32 (codepage) into a <see cref="BarTender.Services.Integrations.ActionTextEncoding"/> enumeration.
        /// </summary>
        /// <param name="codepage"></param>
        /// <returns>Returns a <see cref="BarTender.Services.Integrations.ActionTextEncoding"/> enumeration with a value of the specified codepage.</returns>
        /// <exception cref="System.ArgumentException">Thrown if the codepage is not in the <see cref="BarTender.Services.Integrations.ActionTextEncoding"/> enumeration.</exception>
        public static ActionTextEncoding ToActionTextEncoding(this int codepage)
        {
            // Only codepages that are members of the enum are accepted; any other codepage throws
            // instead of being cast.
            if (Enum.IsDefined(typeof(ActionTextEncoding), codepage))
            {
                return (ActionTextEncoding)(codepage);
            }

            throw new ArgumentException(string.Format(Resources.Msg_TextEncoding_Unsupported_CodePage, codepage));
        }

        /// <summary>
        /// Converts the specified <see cref="BarTender.Services.Integrations.ActionTextEncoding"/> to a codepage which can be used to create a <see cref="System.Text.Encoding"/>.
        /// </summary>
        /// <param name="encoding"></param>
        /// <returns>Returns a codepage of the specified <see cref="BarTender.Services.Integrations.ActionTextEncoding"/>.</returns>
        public static int ToCodePage(this ActionTextEncoding encoding)
        {
            // WindowsDefault is not itself a codepage, so it is resolved to the machine's ANSI
            // codepage at call time; the result differs between machines.
            if (encoding == ActionTextEncoding.WindowsDefault)
            {
                return Encoding.Default.CodePage;
            }
            else
            {
                return (int)encoding;
            }
        }

        /// <summary>
        /// Converts the specified <see cref="BarTender.Services.Integrations.ActionTextEncoding"/> into a system encoding.
        /// </summary>
        /// <param name="encoding"></param>
        /// <returns>Returns a <see cref="System.Text.Encoding"/> instance that is the system encoding that corresponds with the codepage from the specified <see cref="BarTender.Services.Integrations.ActionTextEncoding"/>.</returns>
        public static Encoding ToSystemTextEncoding(this ActionTextEncoding encoding)
        {
            // Same special case as ToCodePage; every other member's numeric value is passed to
            // Encoding.GetEncoding as a codepage, which throws if the platform does not support
            // it.
            if (encoding == ActionTextEncoding.WindowsDefault)
            {
                return Encoding.Default;
            }
            else
            {
                return Encoding.GetEncoding((int)encoding);
            }
        }
    }
}
