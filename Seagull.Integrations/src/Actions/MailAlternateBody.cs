using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using System.Xml.Serialization;
using Seagull.Framework.Net.Mail;

namespace Seagull.Integrations.Actions {
    [Serializable]
    [XmlRoot("MailAlternateBody")]
    public class MailAlternateBody {

        /// <summary>
        /// The defaults match the DefaultValue attributes, so unchanged values are left out of the
        /// XML.
        /// </summary>
        public MailAlternateBody() {
            this.Source = new DataTarget();
            this.ContentType = MailContentType.TextPlain;
            this.BaseUri = String.Empty;
            this.ContentEncoding = ActionTextEncoding.WindowsDefault;
            this.TransferEncoding = TransferEncoding.Base64;
            this.LinkedResources = new List<MailLinkedResource>();
        }

        /// <summary>
        /// Gets or sets the source of alternate view.
        /// </summary>
        [XmlElement]
        public DataTarget Source {
            get;
            set;

        }

        /// <summary>
        /// Gets or sets the MIME content type of this alternate view's data.
        /// </summary>
        [DefaultValue(MailContentType.TextPlain)]
        [XmlElement]
        public MailContentType ContentType {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the base URI to use when resolving relative URIs in the alternate view.
        /// </summary>
        [DefaultValue("")]
        [XmlAttribute]
        public String BaseUri {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the content encoding of the alternate view.
        /// </summary>
        [DefaultValue(ActionTextEncoding.WindowsDefault)]
        [XmlAttribute]
        public ActionTextEncoding ContentEncoding {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Content-Transfer-Encoding used to encode the alternate view.
        /// </summary>
        [DefaultValue(TransferEncoding.Base64)]
        [XmlAttribute]
        public TransferEncoding TransferEncoding {
            get;
            set;
        }

        [XmlArray("LinkedResources")]
        [XmlArrayItem("MailLinkedResource")]
        public List<MailLinkedResource> LinkedResources {
            get;
            set;
        }

        #region Make System Class

        internal AlternateView ToAlternateView() {
            // Source.Value must already hold a string; it is cast, not converted.
            System.Net.Mime.ContentType contentType = this.ContentType.ToSystemContentType();
            // The charset is set before creation, so CreateAlternateViewFromString encodes the
            // text with it.
            contentType.CharSet = this.ContentEncoding.ToSystemTextEncoding().WebName;
            AlternateView view = AlternateView.CreateAlternateViewFromString((String)this.Source.Value, contentType);
            view.TransferEncoding = this.TransferEncoding;
            // Empty or whitespace-only means no base URI. Any other value must be an absolute URI,
            // or the Uri constructor throws.
            if (!String.IsNullOrWhiteSpace(this.BaseUri)) {
                view.BaseUri = new Uri(this.BaseUri);
            }
            foreach (MailLinkedResource source in this.LinkedResources) {
                // Each resource is given this body, so it can resolve its data in the same
                // context.
                view.LinkedResources.Add(source.ToLinkedResource(this));
            }
            return view;
        }

        #endregion
    }
}
