/*
 * Reads and writes the body of a System.Messaging message as plain text in one fixed encoding.
 * Write encodes a string into a new memory stream that becomes the body. Read decodes the whole
 * body stream back into a string with the same encoding.
 */
using System;
using System.IO;
using System.Messaging;
using System.Text;

namespace Seagull.Integrations.Actions
{
    public class PlainTextFormatter : IMessageFormatter, ICloneable
    {
        private Encoding _encoding;

        public PlainTextFormatter(Encoding encoding)
        {
            _encoding = encoding;
        }

        /// <summary>
        /// Accepts every message without inspecting it, so a wrong encoding shows up only as
        /// garbled text from Read.
        /// </summary>
        public bool CanRead(Message message)
        {
            return true;
        }

        public object Read(Message message)
        {
            using (StreamReader reader = new StreamReader(
                message.BodyStream,
                _encoding
                ))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// obj must be a string; any other type makes the cast throw InvalidCastException.
        /// </summary>
        public void Write(Message message, object obj)
        {
            MemoryStream memoryStream = new MemoryStream((
                _encoding.GetBytes((string)obj)
                ));

            message.BodyStream = memoryStream;
        }

        public object Clone()
        {
            // The copy shares the same Encoding instance rather than creating a new one.
            return new PlainTextFormatter(_encoding);
        }
    }
}
