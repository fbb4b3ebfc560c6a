/*
 * Converts a System.Net.Mime transfer encoding to OpenPop's ContentTransferEncoding, mapping
 * quoted-printable, Base64 and 7-bit to their counterparts.
 */
using System.Net.Mime;
using OpenPop.Mime;
using OpenPop.Mime.Header;

namespace OpenPop.Mime.Header
{
    /// <summary>
    /// Extends the functionality provided by System.Net.Mime.TransferEncoding
    /// </summary>
    static class SystemTransferEncodingExtension
    {
        /// <summary>
        /// Converts from a <see cref="System.Net.Mime.TransferEncoding" /> to a <see cref="ContentTransferEncoding" />
        /// </summary>
        internal static ContentTransferEncoding ToContentTransferEncoding(this TransferEncoding transferEncoding)
        {
            switch (transferEncoding)
            {
                case TransferEncoding.QuotedPrintable:
                    return ContentTransferEncoding.QuotedPrintable;
                case TransferEncoding.Base64:
                    return ContentTransferEncoding.Base64;
                case TransferEncoding.SevenBit:
                    return ContentTransferEncoding.SevenBit;
                // Unknown and every value not listed above fall back to quoted-printable, so the
                // method returns a value for any input.
                case TransferEncoding.Unknown:
                    return ContentTransferEncoding.QuotedPrintable;
                default:
                    return ContentTransferEncoding.QuotedPrintable;
            }
        }
    }
}
