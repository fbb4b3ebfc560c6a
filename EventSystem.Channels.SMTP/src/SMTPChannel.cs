/*
 * Reads an XML configuration with SMTP server and Mail settings, then turns each routed event into
 * an e-mail and sends it through one reused SmtpClient. Open must run before ProcessEvent, because
 * it builds the client and fills the mail fields that ProcessEvent reads. UpdateMessage can later
 * replace only the mail fields, while the server and credentials stay as Open set them. Errors in
 * Open and ProcessEvent are written to the trace and thrown again to the caller.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Xml;
using System.Diagnostics;
using Seagull.Framework.XML;
using EventSystem.Router;

namespace EventSystem.Channels
{
    /// <summary>
    /// Handles transfer of events by e-mail.
    /// </summary>
    public class SMTPChannel : IEventChannel
    {
        #region fields

        /// <summary>
        /// Recipient fields hold ';'-separated address lists exactly as read from the Mail
        /// attributes; subject and body are templates filled per event.
        /// </summary>
        private string _mailTo;
        private string _mailFrom;
        private string _mailSubject;
        private string _mailBody;
        private string _mailCc;
        private string _mailBcc;
        private string _mailPriority;
        private string _mailEncoding;
        private string _smtpServer;
        private string _smtpUser;
        /// <summary>
        /// Created once in Open and reused for every send; it is null until Open has run.
        /// </summary>
        private SmtpClient _smtpClient;
        private string _applicationName;

        #endregion

        #region IEventChannel Members

        /// <summary>
        /// Provides information regarding the channel's capabilities.
        /// </summary>
        public ChannelCapabilities Capabilities
        {
            // Each read returns a fresh instance with its default values; nothing is configured
            // here.
            get { return new ChannelCapabilities(); }
        }

        // configure
        public void Open(string xmlConfig, string applicationName)
        {
            _applicationName = applicationName;
            XmlDocument xmlDoc = new SafeXmlDocument();
            try
            {
                xmlDoc.LoadXml(xmlConfig);

                // When several SMTP elements exist, the last one's values win; a missing attribute
                // makes the indexer return null, so .Value throws and the outer catch logs and
                // rethrows.
                XmlNodeList smtpNodes = xmlDoc.GetElementsByTagName("SMTP");
                string smtpPassword = String.Empty;
                foreach (XmlNode node in smtpNodes)
                {
                    _smtpServer = node.Attributes["Server"].Value;
                    _smtpUser = node.Attributes["User"].Value;
                    smtpPassword = Encryption.Decrypt(node.Attributes["Password"].Value);
                }

                // Every Mail attribute is required in the same way, and again the last Mail
                // element overrides earlier ones.
                XmlNodeList mailNodes = xmlDoc.GetElementsByTagName("Mail");

                foreach (XmlNode node in mailNodes)
                {
                    _mailTo = node.Attributes["To"].Value;
                    _mailFrom = node.Attributes["From"].Value;
                    _mailSubject = node.Attributes["Subject"].Value;
                    _mailBody = node.Attributes["Body"].Value;
                    _mailCc = node.Attributes["Cc"].Value;
                    _mailBcc = node.Attributes["Bcc"].Value;
                    _mailPriority = node.Attributes["Importance"].Value;
                    _mailEncoding = node.Attributes["Encoding"].Value;
                }

				// Only the host is set, so the port is SmtpClient's default.
				_smtpClient = new SmtpClient(_smtpServer);

				//if smtp credentails are given, use them. Otherwise use default credentails (windows service credentails.)
				if (_smtpUser.Length > 0 && smtpPassword.Length > 0)
				{
					//authentication protocol
					_smtpClient.Credentials = new NetworkCredential(_smtpUser, smtpPassword);
				}
				else
				{
					// The default credentials are used unless both the user and the password are
					// non-empty. A user with an empty password also falls back to them. Mono has no
					// Windows default credentials and throws; the mail then goes without them.
					try
					{
						_smtpClient.UseDefaultCredentials = true;
					}
					catch (NotImplementedException)
					{
					}
				}
            }
            catch (Exception e)
            {
                // The message is traced before rethrowing so the failure is recorded even if the
                // caller swallows it.
                System.Diagnostics.Trace.TraceError("SMTPChannel.Open   Exception message: {0}\n", e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Nothing is released here; the client built in Open stays in its field.
        /// </summary>
        public void Close()
        {
        }

        // send the event as a mail
        public void ProcessEvent(EventData eventData)
        {
            // An empty From or To makes the event a silent no-op: no mail, no trace, no exception.
            if (_mailFrom.Length > 0 && _mailTo.Length > 0)
            {
                try
                {
                    // Instantiate a new instance of MailMessage
                    MailMessage mMailMessage = new MailMessage();

                    // Placeholders in the configured templates are filled from this event's data,
                    // so the templates themselves are never changed.
                    mMailMessage.Subject = eventData.Substitute(_mailSubject);
                    mMailMessage.Body = eventData.Substitute(_mailBody);
                    mMailMessage.From = new MailAddress(_mailFrom);
                    MailAddressCollection MailTo = mMailMessage.To;
                    MailAddressCollection MailCc = mMailMessage.CC;
                    MailAddressCollection MailBcc = mMailMessage.Bcc;

                    string[] mailToList = _mailTo.Split(';');
                    string[] mailCcList = _mailCc.Split(';');
                    string[] mailBccList = _mailBcc.Split(';');

                    foreach (string mailTo in mailToList)
                    {
                        if (mailTo != null && mailTo.Trim() != "")
                        {
                            // MailAddress throws FormatException for a malformed entry, which
                            // reaches the general catch, so one bad recipient stops the whole
                            // mail.
                            MailAddress mailAddress = new MailAddress(mailTo);
                            MailTo.Add(mailAddress);
                        }
                    }

                    foreach (string mailCc in mailCcList)
                    {
                        if (mailCc != null && mailCc.Trim() != "")
                        {
                            MailAddress mailAddress = new MailAddress(mailCc);
                            MailCc.Add(mailAddress);
                        }
                    }

                    foreach (string mailBcc in mailBccList)
                    {
                        if (mailBcc != null && mailBcc.Trim() != "")
                        {
                            // Constructing the address checks its format before it is added to
                            // Bcc.
                            MailAddress mailAddress = new MailAddress(mailBcc);
                            MailBcc.Add(mailBcc);
                        }
                    }

                    // Matching is case-sensitive. "Automatic" derives priority from severity:
                    // Error gives High, Information gives Low, Warning or any other severity gives
                    // Normal. "High" and "Low" are fixed, and any other value, such as "Normal",
                    // gives Normal.
                    switch (_mailPriority)
                    {
                        case "Automatic":
                            if (eventData.Severity == "Error")
                            {
                                mMailMessage.Priority = MailPriority.High;
                                break;
                            }
                            if (eventData.Severity == "Information")
                            {
                                mMailMessage.Priority = MailPriority.Low;
                                break;
                            }
                            if (eventData.Severity == "Warning")
                            {
                                mMailMessage.Priority = MailPriority.Normal;
                                break;
                            }
                            mMailMessage.Priority = MailPriority.Normal;
                            break;
                        case "High":
                            mMailMessage.Priority = MailPriority.High;
                            break;
                        case "Low":
                            mMailMessage.Priority = MailPriority.Low;
                            break;
                        default:
                            mMailMessage.Priority = MailPriority.Normal;
                            break;
                    }
                    // The same configured name, for example "utf-8", sets both body and subject
                    // encoding; an unknown name makes GetEncoding throw before anything is sent.
                    mMailMessage.BodyEncoding = Encoding.GetEncoding(_mailEncoding);
                    mMailMessage.SubjectEncoding = Encoding.GetEncoding(_mailEncoding);

                    // Send blocks until the server accepts or rejects the message.
                    _smtpClient.Send(mMailMessage);
                }
                catch (SmtpException smtpEx)
                {
                    // The SMTP status code is traced because it says more about server-side
                    // failures than the message text.
                    System.Diagnostics.Trace.TraceError("SMTPChannel.ProcessEvent   SmtpException exception   status code: {0}\n", smtpEx.StatusCode.ToString());
                    throw smtpEx;
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.TraceError("SMTPChannel.ProcessEvent   Exception message: {0}\n", e.Message);
                    throw e;
                }
            }
        }


        /// <summary>
        /// Refreshes the mail settings from the given channel configuration.
        /// </summary>
        public void UpdateMessage(string channelConfiguration)
        {
            // refresh values
            XmlDocument xmlDoc = new SafeXmlDocument();
            // This path has no try/catch, so XML or attribute errors reach the caller without a
            // trace entry.
            xmlDoc.LoadXml(channelConfiguration);

            // Only Mail settings are refreshed; server and credentials keep the values from Open.
            XmlNodeList mailNodes = xmlDoc.GetElementsByTagName("Mail");

            foreach (XmlNode node in mailNodes)
            {
                // An attribute missing partway through throws after earlier fields were already
                // overwritten, which leaves a mix of old and new settings.
                _mailTo = node.Attributes["To"].Value;
                _mailFrom = node.Attributes["From"].Value;
                _mailSubject = node.Attributes["Subject"].Value;
                _mailBody = node.Attributes["Body"].Value;
                _mailCc = node.Attributes["Cc"].Value;
                _mailBcc = node.Attributes["Bcc"].Value;
                _mailPriority = node.Attributes["Importance"].Value;
                _mailEncoding = node.Attributes["Encoding"].Value;
            }
        }


        #endregion
    }
}
