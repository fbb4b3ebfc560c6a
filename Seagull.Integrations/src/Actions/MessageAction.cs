namespace Seagull.Integrations.Actions
{
    using Seagull.Repository.FileTargets;
    using System;
    using System.Xml.Serialization;
    using Properties = Seagull.Integrations.Properties;
 
    /// <summary>
    /// An IntegrationAction that writes a message.
    /// </summary>
    [Serializable]
    [XmlRoot("MessageAction")]
    public class MessageAction : IntegrationAction
    {
        /// <summary>
        /// Initializes the properties of the MessageAction to their default values.
        /// </summary>
        public void InitializeProperties_MessageAction()
        {
            this.Level = ActionMessageLevel.Info;
            this.Message = new DataTarget();
            this.Name = Properties.Resources.DefaultValue_WriteMessageAction_Name;
            this.TypeName = MakeActionTypeName(this.Name);
        }

        /// <summary>
        /// Gets or sets the message level of the message.
        /// </summary>
        [XmlAttribute]
        public ActionMessageLevel Level { get; set; }

        /// <summary>
        /// Gets or sets the message text.
        /// </summary>
        [XmlElement]
        public DataTarget Message { get; set; }

        /// <summary>
        /// Initializes a new instance of the MessageAction class.
        /// </summary>
        public MessageAction()
        {
            this.InitializeProperties_MessageAction();
        }

        /// <summary>
        /// Runs the MessageAction.
        /// </summary>
        /// <param name="actionContext">
        /// The ActionContext providing the context for the MessageAction operation.
        /// </param>
        /// <param name="actionCopy">
        /// An IntegrationAction that contains the properties for the MessageAction operation.
        /// </param>
        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionCopy)
        {
            // Checked before any output so a canceled run writes no message.
            ThrowIfCanceled();

            MessageAction messageAction;

            messageAction = actionCopy as MessageAction;

            // A non-MessageAction argument is skipped silently, with no message and no result
            // properties.
            if (messageAction != null)
            {
                // A null value becomes an empty string so the message and the result are never
                // null.
                string message =
                    messageAction.Message.ToStringValue(actionContext.Variables, this.CancelToken) ?? string.Empty;
                
                this.WriteMessage(actionContext, messageAction.Level, message);

                // The result carries the same text and level that were logged.
                actionContext.Response.Result.Properties.Message = message;
                actionContext.Response.Result.Properties.Level = messageAction.Level;
            }

            return base.OnRun(actionContext, actionCopy);
        }
    }
}
