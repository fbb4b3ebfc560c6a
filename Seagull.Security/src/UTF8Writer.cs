/*
 * String writer that reports UTF-8, so XML written through it declares UTF-8 instead of UTF-16.
 */
using System.Text;
using System.IO;

namespace Seagull.Security
{
    class UTF8Writer : StringWriter
    {
        public override Encoding Encoding
        {
            get
            {
                return Encoding.UTF8;
            }
        }
    }
}
