using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Xml.Serialization;

using Seagull.Integrations.Properties;

using Seagull.Framework.Encryption;
using Seagull.Framework.Extensions;
using Seagull.Framework.Serialization;

namespace Seagull.Integrations.Actions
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
            this.Password = new EncryptedString();
            this.Domain = string.Empty;
            this.WrapContentAsSOAPMessage = false;
            // Milliseconds: 30000 is 30 seconds.
            this.SendTimeout = 30000;
            this.Headers = new SerializableStringDictionary();
            this.RetryCount = 1;
            this.SuccessfulStatusCodes = string.Empty;
            this.Name = Resources.DefaultValue_SendWebRequestAction_Name;
            this.TypeName = MakeActionTypeName(Name);
            this.HTTPRequestResponseVariable = "Response";
        }

        [XmlElement]
        public DataTarget Source { get; set; }

        [XmlElement]
        [DefaultValue("")]
        public string URL { get; set; }

        /// <summary>
        /// Each DefaultValue has to match the initializer value, so that values equal to the
        /// default can be left out of the XML and still come back the same on load.
        /// </summary>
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

        /// <summary>
        /// Serialized through the dictionary's own Field elements.
        /// </summary>
        [XmlElement]
        public SerializableStringDictionary Headers { get; set; }

        [XmlAttribute]
        [DefaultValue(1)]
        public int RetryCount { get; set; }

        /// <summary>
        /// Empty by default. How the list is read is not defined in this class.
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        public string SuccessfulStatusCodes { get; set; }
        
        [XmlAttribute]
        [DefaultValue("Response")]
        public string HTTPRequestResponseVariable { get; set; }
        protected override void OnValidate()
        {
            base.OnValidate();

            Uri uri;
            if (!URL.HasUnresolvedVariables() && !Uri.TryCreate(URL, UriKind.Absolute, out uri))
                throw new InvalidIntegrationActionException(Resources.Msg_SendWebRequestAction_InvalidURL, DisplayName, URL);
            if (RetryCount < 1)
                throw new InvalidIntegrationActionException(Resources.Msg_SendWebRequestAction_InvalidRetryCount, DisplayName, RetryCount);
            if (Authentication == HttpAuthentication.SpecifiedUser && string.IsNullOrWhiteSpace(UserName))
                throw new InvalidIntegrationActionException(Resources.Msg_SendWebRequestAction_InvalidUsername, DisplayName);
            int code;
            if (ParseStatusCodes(SuccessfulStatusCodes).Any(s => !int.TryParse(s, out code)))
                throw new InvalidIntegrationActionException(Resources.Msg_SendWebRequestAction_InvalidSuccessfulStatusCode, DisplayName, SuccessfulStatusCodes);
        }

        /// <summary>
        /// Sends the source (substituted) to the URL and puts the response body into the response
        /// variable; a status that is not a successful one (2xx, or the listed codes) fails the action.
        /// </summary>
        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
        {
            var properties = (SendWebRequestAction)actionProperties;
            VariableDictionary variables = actionContext.Variables;
            string url = variables.SubstituteTwice(properties.URL);
            string body = properties.Source.ToStringValue(variables, 2, CancelToken) ?? string.Empty;
            if (properties.WrapContentAsSOAPMessage)
                body = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\"><soap:Body>" + body + "</soap:Body></soap:Envelope>";

            Exception lastError = null;
            for (int attempt = 0; attempt < Math.Max(1, properties.RetryCount); attempt++)
            {
                ThrowIfCanceled();
                try
                {
                    var request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = properties.Method.ToString();
                    request.Timeout = properties.SendTimeout;
                    if (properties.Authentication == HttpAuthentication.CurrentUser)
                        request.Credentials = CredentialCache.DefaultCredentials;
                    else if (properties.Authentication == HttpAuthentication.SpecifiedUser)
                        request.Credentials = new NetworkCredential(properties.UserName, properties.Password.Value, properties.Domain);
                    foreach (var header in properties.Headers)
                    {
                        try
                        {
                            request.Headers[header.Key] = variables.SubstituteTwice(header.Value);
                        }
                        catch (ArgumentException ex)
                        {
                            throw new InvalidIntegrationActionException(Resources.Msg_SendWebRequestAction_HttpHeaderParseError, header.Key, header.Value, ex.Message);
                        }
                    }
                    if (properties.Method != WebRequestMethod.GET && properties.Method != WebRequestMethod.HEAD)
                    {
                        byte[] data = Encoding.UTF8.GetBytes(body);
                        request.ContentType = properties.ContentType.ToUserString();
                        request.ContentLength = data.Length;
                        using (Stream stream = request.GetRequestStream())
                            stream.Write(data, 0, data.Length);
                    }

                    HttpWebResponse response;
                    try
                    {
                        response = (HttpWebResponse)request.GetResponse();
                    }
                    catch (WebException ex) when (ex.Response is HttpWebResponse)
                    {
                        response = (HttpWebResponse)ex.Response;
                    }
                    using (response)
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        string text = reader.ReadToEnd();
                        string name = string.IsNullOrWhiteSpace(properties.HTTPRequestResponseVariable) ? "Response" : properties.HTTPRequestResponseVariable;
                        variables[name] = text;
                        actionContext.Response.Result.Properties[name] = text;
                        int status = (int)response.StatusCode;
                        var codes = ParseStatusCodes(properties.SuccessfulStatusCodes).ToList();
                        bool success = codes.Count > 0 ? codes.Contains(status.ToString()) : status >= 200 && status < 300;
                        if (!success)
                            throw new ActionException(Resources.Msg_SendWebRequestAction_ResultFailed, url, status, response.StatusDescription);
                    }
                    return base.OnRun(actionContext, actionProperties);
                }
                catch (WebException ex) when (ex.Status == WebExceptionStatus.Timeout)
                {
                    lastError = new TimeoutException(string.Format(Resources.Msg_SendWebRequestAction_Timeout, url, properties.SendTimeout), ex);
                }
                catch (WebException ex)
                {
                    lastError = new ActionException(Resources.Msg_SendWebRequestAction_GeneralException, url, ex.Message);
                }
            }
            throw lastError;
        }

        private static string[] ParseStatusCodes(string codes)
        {
            return (codes ?? string.Empty).Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
