/*
 * Builds an email from this action's settings and sends it over SMTP. Address strings, subject and
 * attachment or resource paths may hold variables. OnValidate checks the configured action and
 * skips any field that still holds unresolved variables. OnRun first writes the variable values
 * into the properties object it is given, then repeats the same checks with every field forced. It
 * then turns that object into a MailMessage and hands it to SmtpSendEmail, which picks credentials
 * from the mail setup and sends under a cancellation token.
 */
using Seagull.Framework.Collections;
using Seagull.Framework.Threading;
using Seagull.Integrations.Integrations;
using Seagull.Integrations.Properties;
using Seagull.Repository;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using Mime = System.Net.Mime;
using Xml = System.Xml.Serialization;

namespace Seagull.Integrations.Actions {
    /// <summary>
    /// Defines an Integration Action used to send an email message.
    /// </summary>
    [Serializable]
    [Xml.XmlRoot("SendEmailAction")]
    public class SendEmailAction : IntegrationAction {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SendEmailAction"/> class.
        /// </summary>
        public SendEmailAction () {
            // Every property starts from the values InitializeProperties_SendEmailAction assigns,
            // which agree with the DefaultValue attributes below.
            InitializeProperties_SendEmailAction ();
        }
        #endregion

        #region Methods
        internal static void SmtpSendEmail (MailMessage email, MailSetup mailSetup, bool enableSsl, CancellationToken cancelToken) {
            // SSL is accepted only together with SMTP authentication, the same rule OnValidate
            // enforces, checked again so this static method holds it on its own.
            if (enableSsl && !mailSetup.Smtp.RequireAuthentication) {
                throw new InvalidOperationException (Resources.Msg_SendEmailAction_SmtpSendEmailInvalidSSLSettings);
            }

            // Server, port and timeout come straight from the mail setup; SmtpClient.Timeout is in
            // milliseconds.
            var smtpClient = new SmtpClient (mailSetup.Smtp.MailServer,
                                                      mailSetup.Smtp.OutgoingPort) {
                                                          Timeout = mailSetup.Timeout,
                                                          EnableSsl = enableSsl
                                                      };
            try {
                // Default credentials are switched on first and stay in effect only when the
                // server does not require authentication; the block below replaces them otherwise.
                smtpClient.UseDefaultCredentials = true;
            }
            catch (NotImplementedException) {
                // Mono has no default (Windows) credentials: the server is contacted without any,
                // as on a host whose process has none to offer.
            }

            if (mailSetup.Smtp.RequireAuthentication) {
                // This has to come before Credentials is assigned, because setting
                // UseDefaultCredentials replaces the Credentials value.
                smtpClient.UseDefaultCredentials = false;
                // With UsePop3Setting the POP3 user name and password are reused for SMTP;
                // otherwise the SMTP pair is used.
                if (mailSetup.Smtp.UsePop3Setting) {
                    smtpClient.Credentials = new System.Net.NetworkCredential (mailSetup.Pop3.UserName, mailSetup.Pop3.Password.Value);
                }
                else {
                    smtpClient.Credentials = new System.Net.NetworkCredential (mailSetup.Smtp.UserName, mailSetup.Smtp.Password.Value);
                }
            }

            // The send runs through CancellableAction.Run with the token, and disposing the client
            // is handed over as the second delegate.
            CancellableAction.Run (
                () => smtpClient.Send (email),
                () => smtpClient.Dispose (),
                cancelToken, timeout:-1);
        }

        #region Variables Support
        /// <summary>
        /// Rewrites the given properties object in place, so the validation and message building
        /// that OnRun does next see the substituted values. Body is not touched here: ToMailMessage
        /// resolves it later with the same variables.
        /// </summary>
        private void SubstituteVariables (ActionContext actionContext, SendEmailAction properties) {
            properties.To = actionContext.Variables.Substitute (properties.To);
            properties.From = actionContext.Variables.Substitute (properties.From);
            properties.Sender = actionContext.Variables.Substitute (properties.Sender);
            properties.CC = actionContext.Variables.Substitute (properties.CC);
            properties.BCC = actionContext.Variables.Substitute (properties.BCC);
            properties.Subject = actionContext.Variables.Substitute (properties.Subject);

            // Every attachment gets its name substituted, but only file-system sources get their
            // path substituted; other data systems are left as they are.
            foreach (var item in properties.Attachments) {
                item.Name = actionContext.Variables.Substitute (item.Name);
                if (item.Source.DataSystem is FileDataSystem fileDataSystem) {
                    fileDataSystem.File.Path = actionContext.Variables.Substitute  (fileDataSystem.File.Path);
                }
            }

            foreach (var item in properties.AlternateViews) {
                item.BaseUri = actionContext.Variables.Substitute (item.BaseUri);
                foreach (var resource in item.LinkedResources) {
                    resource.ContentLinkUri = actionContext.Variables.Substitute (resource.ContentLinkUri);
                    resource.ContentId = actionContext.Variables.Substitute (resource.ContentId);
                    // A linked resource with a null Source or an empty path is skipped here;
                    // OnValidate is where a null Source is rejected.
                    if (resource.Source != null && !string.IsNullOrEmpty (resource.Source.Path)) {
                        resource.Source.Path = actionContext.Variables.Substitute (resource.Source.Path);
                    }
                }
            }
        }
        #endregion

        #region Validation Support
        private void ValidateAddresses (string line, string item, string actionName) {
            // The invalid part of the line comes back as a string; any non-empty result throws,
            // naming the field label and the offending addresses.
            string result = EmailAddress.GetInvalidAddresses (line);
            if (!string.IsNullOrEmpty (result)) {
                throw new InvalidIntegrationActionException (
                    Resources.Msg_SendEmailAction_InvalidEmailFormat,
                    actionName, item, result);
            }
        }

        private void ValidateReadableFilePath (string filePath, string actionName) {
            // Existence is checked before the repository permission lookup, so a missing file
            // reports as missing rather than as unreadable.
            if (!File.Exists (filePath)) {
                throw new InvalidIntegrationActionException (Resources.Msg_Action_InexistentFile, actionName, filePath);
            }

            if (!RepositoryFile.FromPath (filePath).GetPermissions ().HasFlag (RepositoryItemPermissions.Read)) {
                throw new InvalidIntegrationActionException (Resources.Msg_Action_InvalidFilePermissions, actionName, filePath);
            }
        }
        #endregion

        /// <summary>
        /// Called on the properties object after substitution and validation, so the address
        /// strings here are expected to parse. MailAddress would throw on a malformed From or
        /// Sender.
        /// </summary>
        private MailMessage ToMailMessage (ActionContext actionContext) {
            var result = new MailMessage ();

            // Each alternate view and attachment is converted by its own To method; this method
            // only collects the results.
            foreach (var alternateView in AlternateViews) {
                result.AlternateViews.Add (alternateView.ToAlternateView ());
            }

            foreach (var attachment in Attachments) {
                result.Attachments.Add (attachment.ToAttachment ());
            }

            foreach (var address in EmailAddress.ExtractAddresses (BCC)) {
                result.Bcc.Add (address);
            }

            // The body is produced at this point from its data target, with the action's variables
            // and cancellation token.
            result.Body = Body.ToStringValue (actionContext.Variables, CancelToken);

            result.BodyEncoding = BodyEncoding.ToSystemTextEncoding ();

            foreach (var address in EmailAddress.ExtractAddresses (CC)) {
                result.CC.Add (address);
            }

            result.DeliveryNotificationOptions = DeliveryNotificationOptions.ToDeliveryNotificationOptions ();

            // From is also added as the Reply-To address, so replies go to the From address.
            result.From = new MailAddress (From);

            result.ReplyToList.Add (new MailAddress (From));

            result.IsBodyHtml = BodyIsHtml;
            result.Priority = Priority.ToSystemMailPriority ();

            // Sender is optional: a blank or whitespace-only value leaves the message's Sender
            // unset.
            if (!string.IsNullOrWhiteSpace (Sender)) {
                result.Sender = new MailAddress (Sender);
            }

            result.Subject = Subject;

            result.SubjectEncoding = SubjectEncoding.ToSystemTextEncoding ();

            // To, CC and BCC strings are split into individual addresses by
            // EmailAddress.ExtractAddresses before they are added.
            foreach (var address in EmailAddress.ExtractAddresses (To)) {
                result.To.Add (address);
            }

            return result;
        }

        /// <summary>
        /// With alwaysValidate false, each field that still holds unresolved variables is skipped;
        /// with true, every check runs. For example, if To holds only a variable and CC and BCC are
        /// empty, design-time validation passes, and run-time validation catches an empty result.
        /// </summary>
        private void OnRunValidate (SendEmailAction properties, bool alwaysValidate) {
            if (alwaysValidate || !DynamicConcurrentDictionary.HasUnresolvedVariables (properties.To)) {
                ValidateAddresses (properties.To, "To", properties.DisplayName);

                // The recipient count sits inside the To block, so it is skipped whenever To is
                // skipped. For To "a@x", CC "" and BCC "", the total is 1+0+0 = 1 and passes;
                // three empty fields give 0 and throw.
                if (EmailAddress.ExtractAddresses (properties.To).Count + EmailAddress.ExtractAddresses (properties.CC).Count + EmailAddress.ExtractAddresses (properties.BCC).Count == 0) {
                    throw new InvalidIntegrationActionException (Resources.Msg_SendEmailAction_ToCcBccAddressEmpty, properties.DisplayName);
                }
            }

            if (alwaysValidate || !DynamicConcurrentDictionary.HasUnresolvedVariables (properties.From)) {
                ValidateAddresses (properties.From, "From", properties.DisplayName);

                // From must resolve to exactly one address: zero throws here and two or more throw
                // just below.
                if (EmailAddress.ExtractAddresses (properties.From).Count == 0) {
                    throw new InvalidIntegrationActionException (Resources.Msg_SendEmailAction_FromAddressEmpty, properties.DisplayName);
                }

                if (EmailAddress.ExtractAddresses (properties.From).Count > 1) {
                    throw new InvalidIntegrationActionException (Resources.Msg_SendEmailAction_MoreThanOneFromAddress, properties.DisplayName);
                }
            }

            if (alwaysValidate || !DynamicConcurrentDictionary.HasUnresolvedVariables (properties.Sender)) {
                ValidateAddresses (properties.Sender, "Sender", properties.DisplayName);

                // Sender may be empty but may not name more than one address.
                if (EmailAddress.ExtractAddresses (properties.Sender).Count > 1) {
                    throw new InvalidIntegrationActionException (Resources.Msg_SendEmailAction_MoreThanOneSenderAddress, properties.DisplayName);
                }
            }

            if (alwaysValidate || !DynamicConcurrentDictionary.HasUnresolvedVariables (properties.CC)) {
                ValidateAddresses (properties.CC, "CC", properties.DisplayName);
            }

            if (alwaysValidate || !DynamicConcurrentDictionary.HasUnresolvedVariables (properties.BCC)) {
                ValidateAddresses (properties.BCC, "BCC", properties.DisplayName);
            }

            // Only attachments backed by a file system are checked for an existing, readable file.
            foreach (var attachment in properties.Attachments) {
                if (attachment.Source.DataSystem is FileDataSystem fileDataSystem) {
                    if (alwaysValidate || !DynamicConcurrentDictionary.HasUnresolvedVariables (fileDataSystem.File.Path)) {
                        ValidateReadableFilePath (fileDataSystem.File.Path, properties.DisplayName);
                    }
                }
            }

            foreach (var alternate in properties.AlternateViews) {
                foreach (var resource in alternate.LinkedResources) {
                    // Any exception thrown inside this block, including one from GetLegalUri, is
                    // rewrapped as an invalid-action error carrying the original message.
                    try {
                        // The URI check is skipped when either the view's base URI or the
                        // resource's content link still holds variables, since both feed the
                        // resulting URI.
                        bool containsVariables = DynamicConcurrentDictionary.HasUnresolvedVariables (alternate.BaseUri) || DynamicConcurrentDictionary.HasUnresolvedVariables (resource.ContentLinkUri);
                        if (alwaysValidate || !containsVariables) {
                            resource.GetLegalUri (alternate);
                        }
                    }
                    catch (Exception ex) {
                        throw new InvalidIntegrationActionException (Resources.Msg_SendEmailAction_InvalidUri, properties.DisplayName, ex.Message);
                    }

                    // The linked resource's source path must name an existing file that the
                    // repository reports as readable.
                    if (alwaysValidate || !DynamicConcurrentDictionary.HasUnresolvedVariables (resource.Source.Path)) {
                        ValidateReadableFilePath (resource.Source.Path, properties.DisplayName);
                    }
                }
            }
        }

        /// <summary>
        /// Validates the Action regardless if the Setup has been validated or not.
        /// </summary>
        protected override void OnValidate () {
            // The base class checks run first, and the checks specific to this action follow.
            base.OnValidate ();

            bool alwaysValidate = false;
            // Design-time mode: fields that still hold variables are left for OnRun to check after
            // substitution.
            OnRunValidate (this, alwaysValidate);

            //Validate Encoding to prevent throwing exceptions when Run
            try {
                // Each encoding is converted once here only to see whether it throws, so a bad
                // code page fails validation instead of failing at send time.
                BodyEncoding.ToSystemTextEncoding ();
            }
            catch (Exception ex) {
                throw new InvalidIntegrationActionException (Resources.Msg_SendEmailAction_InvalidCodePage_BodyEncoding, DisplayName, ex.Message);
            }

            try {
                SubjectEncoding.ToSystemTextEncoding ();
            }
            catch (Exception ex) {
                throw new InvalidIntegrationActionException (Resources.Msg_SendEmailAction_InvalidCodePage_SubjectEncoding, DisplayName, ex.Message);
            }

            //Validate authentication use by Smtp server
            if (MailSetup.Smtp.RequireAuthentication && !MailSetup.Smtp.UsePop3Setting) {
                if (string.IsNullOrEmpty (MailSetup.Smtp.UserName)) {
                    throw new InvalidIntegrationActionException (Resources.Msg_SendEmailAction_InvalidEmptyString_SmtpUsername, DisplayName);
                }
                if (string.IsNullOrEmpty (MailSetup.Smtp.Password.Value)) {
                    throw new InvalidIntegrationActionException (Resources.Msg_SendEmailAction_InvalidEmptyString_SmtpPassword, DisplayName);
                }
            }

            //Validate authentication use by Pop3 server
            if (MailSetup.Smtp.UsePop3Setting) {
                if (string.IsNullOrEmpty (MailSetup.Pop3.UserName)) {
                    throw new InvalidIntegrationActionException (Resources.Msg_SendEmailAction_InvalidEmptyString_Pop3Username, DisplayName);
                }
                if (string.IsNullOrEmpty (MailSetup.Pop3.Password.Value)) {
                    throw new InvalidIntegrationActionException (Resources.Msg_SendEmailAction_InvalidEmptyString_Pop3Password, DisplayName);
                }
            }

            //Validate SSL Settings
            if (EnableSSL && !MailSetup.Smtp.RequireAuthentication) {
                throw new InvalidIntegrationActionException (Resources.Msg_SendEmailAction_InvalidSSLSettings, DisplayName);
            }

            foreach (var alternate in AlternateViews) {
                // Only text content types are accepted for alternate views.
                if (!alternate.ContentType.IsText ()) {
                    throw new InvalidIntegrationActionException (Resources.Msg_SendEmailAction_UnsupportedAlternateBodyType, DisplayName);
                }

                foreach (var resource in alternate.LinkedResources) {
                    // A linked resource without a source is rejected here, before OnRun's
                    // substitution and checks read Source.
                    if (resource.Source == null) {
                        throw new InvalidIntegrationActionException (Resources.Msg_SendEmailAction_EmptyLinkedResource, DisplayName);
                    }
                }
            }
        }

        /// <inheritdoc />
        protected override ActionContext OnRun (ActionContext actionContext, IntegrationAction actionProperties) {
            // The object substituted, validated and sent is actionProperties, not necessarily this
            // instance.
            var properties = actionProperties as SendEmailAction;

            // Substitution has to come first so that the forced validation and the message see
            // resolved addresses and paths.
            SubstituteVariables (actionContext, properties);

            bool alwaysValidate = true;
            // Run-time mode: after substitution every field is validated, whether or not it held
            // variables.
            OnRunValidate (properties, alwaysValidate);

            // Disposing the MailMessage after the send also disposes its attachments and alternate
            // views.
            using (var message = properties.ToMailMessage (actionContext)) {
                SmtpSendEmail (message, properties.MailSetup, properties.EnableSSL, CancelToken);
            }

            return base.OnRun (actionContext, actionProperties);
        }        
        #endregion

        #region Properties
        /// <summary>
        /// Process-wide defaults held as static readonly fields: UTF-8 text encoding and Base64
        /// transfer encoding.
        /// </summary>
        internal static readonly System.Text.Encoding DefaultEncoding = System.Text.Encoding.UTF8;
        internal static readonly Mime.TransferEncoding DefaultTransferEncoding = Mime.TransferEncoding.Base64;

        /// <summary>
        /// Initializes all the properties for SendEmailAction object. Used initially when the object is created and
        /// also ensures that the property values are reset once the ActionType is changed in runtime GUI.
        /// </summary>
        public void InitializeProperties_SendEmailAction () {
            // Address fields are reset to empty strings rather than null, so substitution and
            // address parsing start from an empty value.
            To = string.Empty;
            From = string.Empty;
            Sender = string.Empty;
            CC = string.Empty;
            BCC = string.Empty;
            // Body, MailSetup and both lists are replaced with new instances, so a reset also
            // drops server settings, attachments and alternate views.
            Body = new DataTarget ();
            BodyEncoding = ActionTextEncoding.UnicodeUTF8;
            BodyIsHtml = false;
            Subject = string.Empty;
            SubjectEncoding = ActionTextEncoding.UnicodeUTF8;
            EnableSSL = false;
            DeliveryNotificationOptions = MailDeliveryNotificationOptions.None;
            Priority = MailPriority.Normal;
            MailSetup = new MailSetup ();
            // The lists are never left null by this method; SubstituteVariables and validation
            // iterate them without null checks.
            Attachments = new List<MailAttachment> ();
            AlternateViews = new List<MailAlternateBody> ();

            Name = Resources.DefaultValue_SendEmailAction_Name;
            // TypeName is derived from the Name assigned just above, so these two lines must stay
            // in this order.
            TypeName = MakeActionTypeName (Name);
        }

        /// <summary>
        /// Gets or sets the recipients for this e-mail message.
        /// </summary>
        [DefaultValue ("")]
        [Xml.XmlElement]
        public string To {
            // One or more recipient addresses in a single string, split by
            // EmailAddress.ExtractAddresses; may hold variables that are substituted at run time.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the address from which the e-mail will be sent.
        /// </summary>
        [Xml.XmlElement]
        [DefaultValue ("")]
        public string From {
            // Must resolve to exactly one address, which also becomes the message's Reply-To.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the address of the sender of the mail message.
        /// </summary>
        [Xml.XmlElement]
        [DefaultValue ("")]
        public string Sender {
            // Optional; when set, it must hold at most one address.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the copy address for this e-mail.
        /// </summary>
        [DefaultValue ("")]
        [Xml.XmlElement]
        public string CC {
            // Counted together with To and BCC in the check that at least one recipient exists.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the blind copy address for this e-mail.
        /// </summary>
        [DefaultValue ("")]
        [Xml.XmlElement]
        public string BCC {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the Data Target for the body of the e-mail message to send.
        /// </summary>
        [Xml.XmlElement]
        public DataTarget Body {
            // Resolved to text only when the message is built, with the action's variables applied
            // at that point.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the encoding for the body of the e-mail message to send.
        /// </summary>
        [DefaultValue (typeof (ActionTextEncoding), "UnicodeUTF8")]
        [Xml.XmlAttribute]
        public ActionTextEncoding BodyEncoding {
            // Converted with ToSystemTextEncoding; OnValidate tries the conversion so an unusable
            // value fails early.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets a value indicating whether the email is in HTML format or not.
        /// </summary>
        [DefaultValue (false)]
        [Xml.XmlAttribute]
        public bool BodyIsHtml {
            // Copied to MailMessage.IsBodyHtml; it applies to the main body, not to the alternate
            // views.
            get;
            set;
        }             
        /// <summary>
        /// Gets or sets the subject for the e-mail message to send.
        /// </summary>
        [DefaultValue ("")]
        [Xml.XmlElement]
        public string Subject {
            // Variables in the subject are substituted at run time before the message is built.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the encoding for the subject of the e-mail message to send.
        /// </summary>
        [DefaultValue (typeof (ActionTextEncoding), "UnicodeUTF8")]
        [Xml.XmlAttribute]
        public ActionTextEncoding SubjectEncoding {
            // Checked and converted the same way as BodyEncoding.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets a value indicating whether the host uses Secure Socket Layer (SSL) to encrypt the connection or not.
        /// When SSL is used, the password is encrypted, so it is the best option from the point of view of connection safety.
        /// </summary>
        [Xml.XmlAttribute]
        [DefaultValue (false)]
        public bool EnableSSL {
            // Valid only when the mail setup requires SMTP authentication; both OnValidate and
            // SmtpSendEmail reject SSL without it.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the delivery notifications that this mail message must send.
        /// </summary>
        [Xml.XmlAttribute]
        [DefaultValue (typeof (MailDeliveryNotificationOptions), "None")]
        public MailDeliveryNotificationOptions DeliveryNotificationOptions {
            // Converted by ToDeliveryNotificationOptions when the message is built.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the priority of this e-mail message.
        /// </summary>
        [Xml.XmlAttribute]
        [DefaultValue (typeof (MailPriority), "Normal")]
        public MailPriority Priority {
            // Converted by ToSystemMailPriority when the message is built.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the configuration to use with e-mail settings.
        /// </summary>
        [Xml.XmlElement]
        public MailSetup MailSetup {
            // Supplies server, port, timeout, the authentication switch and the SMTP or POP3
            // credentials read at send time.
            get;
            set;
        }
        

        /// <summary>
        /// List of attachments for the e-mail message.
        /// </summary>
        [Xml.XmlArrayItem ("MailAttachment")]
        [Xml.XmlArray ("Attachments")]
        public List<MailAttachment> Attachments {
            // Each entry becomes a MailMessage attachment through ToAttachment; file-backed
            // entries get their path substituted and are checked to be readable.
            get;
            set;
        }

        /// <summary>
        /// Gets the collection of alternate views for this e-mail message.
        /// </summary>
        [Xml.XmlArray ("AlternateViews")]
        [Xml.XmlArrayItem ("MailAlternateBody")]
        public List<MailAlternateBody> AlternateViews {
            // Every view must have a text content type, and each of its linked resources needs a
            // source whose file is readable.
            get;
            set;
        }
        #endregion
    }
}
