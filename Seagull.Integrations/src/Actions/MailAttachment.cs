/*
 * Describes a mail attachment as XML-serializable settings and turns it into a System.Net.Mail
 * Attachment. ToAttachment takes bytes from Source, applies the name, encodings and content type,
 * then adds either file metadata or a charset depending on where the data came from.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using System.Xml.Serialization;

namespace Seagull.Integrations.Actions
{
	[Serializable]
	[XmlRoot("MailAttachment")]
	public class MailAttachment
	{
		/// <summary>
		/// These defaults match the DefaultValue attributes, so attributes left out of the XML come
		/// back with the same values after deserialization.
		/// </summary>
		public MailAttachment()
		{
			Source = new DataTarget();

			ContentType = MailContentType.TextPlain;
			Name = string.Empty;
			NameEncoding = ActionTextEncoding.WindowsDefault;
			ContentEncoding = ActionTextEncoding.WindowsDefault;

			TransferEncoding = TransferEncoding.Base64;
		}

		[XmlElement]
		public DataTarget Source { get; set; }

		[XmlElement]
		[DefaultValue(MailContentType.TextPlain)]
		public MailContentType ContentType { get; set; }

		[DefaultValue("")]
		[XmlAttribute]
		public string Name { get; set; }
		[DefaultValue(ActionTextEncoding.WindowsDefault)]
		[XmlAttribute]
		public ActionTextEncoding NameEncoding { get; set; }
		[DefaultValue(ActionTextEncoding.WindowsDefault)]
		[XmlAttribute]
		public ActionTextEncoding ContentEncoding { get; set; }
		[DefaultValue(TransferEncoding.Base64)]
		[XmlAttribute]
		public TransferEncoding TransferEncoding { get; set; }

		internal Attachment ToAttachment()
		{
			// Raw bytes win when present; otherwise Value must be a string, since the cast throws
			// for any other type.
			byte[] attachmentData = Source.ValueBytes ?? ContentEncoding.ToSystemTextEncoding().GetBytes((string)Source.Value);

			// The Attachment owns the MemoryStream and releases it when the attachment is
			// disposed.
			Attachment attachment = new Attachment(new MemoryStream(attachmentData), ContentType.ToSystemContentType());
			attachment.Name = Name;
			attachment.NameEncoding = NameEncoding.ToSystemTextEncoding();
			attachment.TransferEncoding = TransferEncoding;

			//ContentDisposition
			string filePath = Source.DataSystem is FileDataSystem ? ((FileDataSystem)Source.DataSystem).File.Path : null;
			// Only file-backed sources get timestamps and size; other sources only get a charset.
			if(!string.IsNullOrWhiteSpace(filePath))
			{
				ContentDisposition contentDisposition = attachment.ContentDisposition;
				contentDisposition.CreationDate = System.IO.File.GetCreationTime(filePath);
				contentDisposition.ModificationDate = System.IO.File.GetLastWriteTime(filePath);
				contentDisposition.ReadDate = System.IO.File.GetLastAccessTime(filePath);
				contentDisposition.Size = new FileInfo(filePath).Length;
				contentDisposition.DispositionType = System.Net.Mime.DispositionTypeNames.Attachment;
				// FileName comes from Name, not the file path, so a Name of "reports/a.txt" gives
				// "a.txt".
				contentDisposition.FileName = Path.GetFileName(Name);
			}
			else
			{
				attachment.ContentType.CharSet = ContentEncoding.ToSystemTextEncoding().WebName;
			}

			return attachment;
		}
	}
}
