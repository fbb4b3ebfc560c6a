/*
 * Describes an alternate body of an email: its source text, MIME type, charset, transfer encoding,
 * base URI and linked resources. ToAlternateView turns these settings into a
 * System.Net.Mail.AlternateView. It then converts each linked resource, passing this body to the
 * resource's own conversion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Mail;
using System.Net.Mime;
using System.Xml.Serialization;
using Seagull;
using Seagull.Framework.Serialization;

namespace BarTender.Services.Integrations.Actions
{
	[System.Serializable]
	[XmlRoot("MailAlternateBody")]
	public class MailAlternateBody
	{
		public MailAlternateBody()
		{
			this.Source = new DataTarget();

			this.ContentType = MailContentType.TextPlain;

			this.BaseUri = string.Empty;

			this.ContentEncoding = ActionTextEncoding.WindowsDefault;

			this.TransferEncoding = System.Net.Mime.TransferEncoding.Base64;
			
			this.LinkedResources = new List<MailLinkedResource>();
		}

		[XmlElement]
		public DataTarget Source
		{
			get;
			set;
		}

		[XmlElement]
		[DefaultValue(MailContentType.TextPlain)]
		public MailContentType ContentType
		{
			get;
			set;
		}

		[DefaultValue("")]
		[XmlAttribute]
		public string BaseUri
		{
			get;
			set;
		}

		[DefaultValue(ActionTextEncoding.WindowsDefault)]
		[XmlAttribute]
		public ActionTextEncoding ContentEncoding
		{
			get;
			set;
		}

		[DefaultValue(System.Net.Mime.TransferEncoding.Base64)]
		[XmlAttribute]
		public System.Net.Mime.TransferEncoding TransferEncoding
		{
			get;
			set;
		}

		[XmlArrayItem("MailLinkedResource")]
		[XmlArray("LinkedResources")]
		public List<MailLinkedResource> LinkedResources
		{
			get;
			set;
		}

		internal System.Net.Mail.AlternateView ToAlternateView()
		{
			// The charset name comes from the chosen text encoding and is set before creation, so
			// the text is encoded with it and the header matches the bytes.
			var contentType = this.ContentType.ToSystemContentType();
			contentType.CharSet = this.ContentEncoding.ToSystemTextEncoding().WebName;
			// The data target's value is cast to string, so the source must hold text when the
			// view is built.
			var alternateView = System.Net.Mail.AlternateView.CreateAlternateViewFromString((string)this.Source.Value, contentType);
			
			alternateView.TransferEncoding = this.TransferEncoding;

			// A blank base URI leaves the view's base unset. Any other text must form an absolute
			// URI, because new Uri(string) throws UriFormatException for relative text.
			if (!string.IsNullOrWhiteSpace(this.BaseUri))
			{
				alternateView.BaseUri = new Uri(this.BaseUri);	
			}

			// Resources are attached in list order; an empty list attaches none.
			foreach (var linkedResource in this.LinkedResources)
			{
				alternateView.LinkedResources.Add(linkedResource.ToLinkedResource(this));
			}

			return alternateView;
		}
	}
}
