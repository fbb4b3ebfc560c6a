using OpenPop.Mime;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// A mail the trigger read: its number in this POP3 session and the message. BodyBoundary names
    /// the message across sessions (numbers change once earlier mail is deleted).
    /// </summary>
    internal class TriggerMailMessage
    {
        public TriggerMailMessage(int messageIndex)
        {
            MessageIndex = messageIndex;
        }

        public int MessageIndex { get; private set; }

        public Message MimeMessage { get; set; }

        public string BodyBoundary
        {
            get
            {
                if (MimeMessage == null)
                    return null;
                return MimeMessage.Headers.ContentType.Boundary ?? MimeMessage.Headers.MessageId;
            }
        }
    }
}
