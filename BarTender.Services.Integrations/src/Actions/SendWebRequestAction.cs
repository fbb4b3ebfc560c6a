/*
 * Describes an action that sends data from a data target to a URL as a web request, serialized to
 * XML under a SendWebRequestAction root. Its settings cover method, content type, authentication,
 * headers, timeout, retries and accepted status codes. The constructor gives each property its
 * starting value, matching the DefaultValue attributes so that values left out of the XML read
 * back the same.
 */
using System;
using System.ComponentModel;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Xml.Serialization;

using BarTender.Services.Integrations.Properties;

using Seagull.Framework.Encryption;
using Seagull.Framework.Extensions;
using Seagull.Framework.Serialization;

namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// SendWebRequestAction
    /// </summary>
    [Serializable]
    [XmlRoot("SendWebRequestAction")]
    public class SendWebRequestAction : IntegrationAction
    {
        public SendWebRequestAction()
        {
            InitializeProperties_SendWebRequestAction();
        }

        public void InitializeProperties_SendWebRequestAction()
        {
            this.Source = new DataTarget();
            this.URL = string.Empty;
            this.Method = WebRequestMethod.POST;
            this.ContentType = HttpContentType.W3FormUrlencoded;
            this.Authentication = HttpAuthentication.Anonymous;
            this.UserName = string.Empty;
            // Password starts as an empty EncryptedString rather than null, so it is never null
            // right after construction.
            this.Password = new EncryptedString();
            this.Domain = string.Empty;
            this.WrapContentAsSOAPMessage = false;
            this.SendTimeout = 30000;
            // Headers starts empty. SerializableStringDictionary writes each header as a Field
            // element with a Name attribute, which a plain Dictionary cannot do under
            // XmlSerializer.
            this.Headers = new SerializableStringDictionary();
            this.RetryCount = 1;
            this.SuccessfulStatusCodes = string.Empty;
            this.Name = Resources.DefaultValue_SendWebRequestAction_Name;
            // TypeName is derived from Name, so this line must follow the Name assignment.
            this.TypeName = MakeActionTypeName(Name);
            this.HTTPRequestResponseVariable = "Response";
        }

        [XmlElement]
        public DataTarget Source { get; set; }

        /// <summary>
        /// URL is an element rather than an attribute, but DefaultValue still applies, so an empty
        /// URL writes no element.
        /// </summary>
        [XmlElement]
        [DefaultValue("")]
        public string URL { get; set; }

        [XmlAttribute]
        [DefaultValue(WebRequestMethod.POST)]
        public WebRequestMethod Method { get; set; }

        [XmlAttribute]
        [DefaultValue(HttpContentType.W3FormUrlencoded)]
        public HttpContentType ContentType { get; set; }

        [XmlAttribute]
        [DefaultValue(HttpAuthentication.Anonymous)]
        public HttpAuthentication Authentication { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string UserName { get; set; }

        [XmlElement]
        public EncryptedString Password { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string Domain { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool WrapContentAsSOAPMessage { get; set; }

        [XmlAttribute]
        [DefaultValue(30000)]
        public int SendTimeout { get; set; }

        [XmlElement]
        public SerializableStringDictionary Headers { get; set; }

        [XmlAttribute]
        [DefaultValue(1)]
        public int RetryCount { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string SuccessfulStatusCodes { get; set; }
        
        [XmlAttribute]
        [DefaultValue("Response")]
        public string HTTPRequestResponseVariable { get; set; }
    }
}
