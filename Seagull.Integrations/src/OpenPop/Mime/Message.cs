// Stands in for the parts of the embedded OpenPop.NET copy (a POP3 client and MIME library, not served
// by NuGet) that the tree lacks: a received message, its parts and headers. The work is done by MimeKit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using OpenPop.Mime.Header;
using OpenPop.Mime.Traverse;

namespace OpenPop.Mime
{
    /// <summary>A message read from the mailbox.</summary>
    public class Message
    {
        private readonly MimeKit.MimeMessage _message;

        public Message(MimeKit.MimeMessage message)
        {
            _message = message;
            Headers = new MessageHeader(message);
            MessagePart = new MessagePart(message.Body);
        }

        public MessageHeader Headers { get; private set; }

        public MessagePart MessagePart { get; private set; }

        public List<MessagePart> FindAllAttachments()
        {
            return new AttachmentFinder().VisitMessage(this);
        }

        /// <summary>The plain-text body, else the first text part; empty when there is none.</summary>
        public string GetMainBodyAsText()
        {
            if (_message.TextBody != null)
                return _message.TextBody;
            var text = new TextVersionFinder().VisitMessage(this).FirstOrDefault();
            return text != null ? text.GetBodyAsText() : string.Empty;
        }

        public MailMessage ToMailMessage()
        {
            var mail = new MailMessage();
            if (_message.From.Mailboxes.Any())
                mail.From = new MailAddress(_message.From.Mailboxes.First().Address);
            foreach (var to in _message.To.Mailboxes)
                mail.To.Add(to.Address);
            foreach (var cc in _message.Cc.Mailboxes)
                mail.CC.Add(cc.Address);
            mail.Subject = _message.Subject ?? string.Empty;
            mail.IsBodyHtml = _message.TextBody == null && _message.HtmlBody != null;
            mail.Body = _message.TextBody ?? _message.HtmlBody ?? string.Empty;
            foreach (var attachment in FindAllAttachments())
                mail.Attachments.Add(new Attachment(new System.IO.MemoryStream(attachment.Body), attachment.FileName));
            return mail;
        }
    }

    /// <summary>One part of a message: text, an attachment, or a multipart holding others.</summary>
    public class MessagePart
    {
        private readonly MimeKit.MimeEntity _entity;

        public MessagePart(MimeKit.MimeEntity entity)
        {
            _entity = entity;
            var multipart = entity as MimeKit.Multipart;
            MessageParts = multipart != null ? multipart.Select(e => new MessagePart(e)).ToList() : new List<MessagePart>();
            var part = entity as MimeKit.MimePart;
            if (part != null && part.Content != null)
            {
                using (var stream = new System.IO.MemoryStream())
                {
                    part.Content.DecodeTo(stream);
                    Body = stream.ToArray();
                }
            }
            else
                Body = new byte[0];
        }

        public bool IsMultiPart { get { return _entity is MimeKit.Multipart; } }

        public List<MessagePart> MessageParts { get; private set; }

        public byte[] Body { get; private set; }

        public string FileName
        {
            get { var part = _entity as MimeKit.MimePart; return part != null && part.FileName != null ? part.FileName : "(no name)"; }
        }

        public bool IsText
        {
            get { return _entity is MimeKit.TextPart; }
        }

        public bool IsAttachment
        {
            get { return _entity is MimeKit.MimePart && (_entity.IsAttachment || !IsText); }
        }

        public string GetBodyAsText()
        {
            var text = _entity as MimeKit.TextPart;
            return text != null ? text.Text : System.Text.Encoding.UTF8.GetString(Body);
        }
    }
}

namespace OpenPop.Mime.Header
{
    /// <summary>How a part's body is encoded.</summary>
    public enum ContentTransferEncoding
    {
        SevenBit,
        EightBit,
        QuotedPrintable,
        Base64,
        Binary
    }

    /// <summary>An address of a header.</summary>
    public class RfcMailAddress
    {
        public RfcMailAddress(string address, string displayName)
        {
            Address = address ?? string.Empty;
            DisplayName = displayName ?? string.Empty;
        }

        public string Address { get; private set; }

        public string DisplayName { get; private set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(DisplayName) ? Address : string.Format("{0} <{1}>", DisplayName, Address);
        }
    }

    /// <summary>A Received header: the hop and when it took the message.</summary>
    public class Received
    {
        public DateTime Date { get; set; }

        public string Raw { get; set; }
    }

    /// <summary>The headers of a message.</summary>
    public class MessageHeader
    {
        public MessageHeader(MimeKit.MimeMessage message)
        {
            Subject = message.Subject ?? string.Empty;
            From = ToAddresses(message.From).FirstOrDefault();
            Sender = message.Sender != null ? new RfcMailAddress(message.Sender.Address, message.Sender.Name) : null;
            To = ToAddresses(message.To);
            Cc = ToAddresses(message.Cc);
            Bcc = ToAddresses(message.Bcc);
            DateSent = message.Date.UtcDateTime;
            MessageId = message.MessageId ?? string.Empty;
            ContentType = new System.Net.Mime.ContentType(message.Body != null ? message.Body.ContentType.MimeType : "text/plain");
            if (message.Body != null && message.Body.ContentType.Boundary != null)
                ContentType.Boundary = message.Body.ContentType.Boundary;
            ContentDescription = message.Headers[MimeKit.HeaderId.ContentDescription];
            ContentLocation = message.Body != null && message.Body.ContentLocation != null ? message.Body.ContentLocation.ToString() : null;
            MimeVersion = message.MimeVersion != null ? message.MimeVersion.ToString() : null;
            ReplyToList = ToAddresses(message.ReplyTo);
            Importance = message.Importance == MimeKit.MessageImportance.High ? MailPriority.High
                : message.Importance == MimeKit.MessageImportance.Low ? MailPriority.Low : MailPriority.Normal;
            Received = message.Headers.Where(h => h.Id == MimeKit.HeaderId.Received).Select(h => new Received { Raw = h.Value, Date = ReceivedDate(h.Value) }).ToList();
        }

        public string Subject { get; private set; }
        public string MessageId { get; private set; }
        public RfcMailAddress From { get; private set; }
        public RfcMailAddress Sender { get; private set; }
        public List<RfcMailAddress> To { get; private set; }
        public List<RfcMailAddress> Cc { get; private set; }
        public List<RfcMailAddress> Bcc { get; private set; }
        public DateTime DateSent { get; private set; }
        public System.Net.Mime.ContentType ContentType { get; private set; }
        public string ContentDescription { get; private set; }
        public string ContentLocation { get; private set; }
        public string MimeVersion { get; private set; }
        public List<RfcMailAddress> ReplyToList { get; private set; }
        public MailPriority Importance { get; private set; }
        public List<Received> Received { get; private set; }

        private static List<RfcMailAddress> ToAddresses(MimeKit.InternetAddressList list)
        {
            return list.Mailboxes.Select(m => new RfcMailAddress(m.Address, m.Name)).ToList();
        }

        private static DateTime ReceivedDate(string value)
        {
            int separator = value.LastIndexOf(';');
            DateTimeOffset date;
            return separator >= 0 && MimeKit.Utils.DateUtils.TryParse(value.Substring(separator + 1).Trim(), out date) ? date.UtcDateTime : DateTime.MinValue;
        }
    }
}

namespace OpenPop.Mime.Traverse
{
    /// <summary>Walks the parts of a message, answering for each leaf and merging the answers.</summary>
    public abstract class AnswerMessageTraverser<TAnswer>
    {
        public TAnswer VisitMessage(Message message)
        {
            if (message == null)
                throw new ArgumentNullException("message");
            return VisitMessagePart(message.MessagePart);
        }

        public TAnswer VisitMessagePart(MessagePart messagePart)
        {
            if (messagePart == null)
                throw new ArgumentNullException("messagePart");
            if (!messagePart.IsMultiPart)
                return CaseLeaf(messagePart);
            return MergeLeafAnswers(messagePart.MessageParts.Select(VisitMessagePart).ToList());
        }

        protected abstract TAnswer CaseLeaf(MessagePart messagePart);

        protected abstract TAnswer MergeLeafAnswers(List<TAnswer> leafAnswers);
    }
}
