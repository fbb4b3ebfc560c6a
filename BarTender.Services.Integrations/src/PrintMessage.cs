namespace BarTender.Services.Integrations
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents a message produced while printing.
    /// </summary>
    [Serializable]
    [XmlRoot("PrintMessage")]
    public class PrintMessage
    {
        /// <summary>
        /// Gets and sets the text of the message.
        /// </summary>
        [XmlElement]
        public string Text { get; set; }

        /// <summary>
        /// Gets and sets the identifier of the message.
        /// </summary>
        [XmlAttribute]
        public int ID { get; set; }

        /// <summary>
        /// Gets and sets the severity of the message.
        /// </summary>
        [XmlAttribute]
        public PrintMessageSeverity Severity { get; set; }

        /// <summary>
        /// Gets and sets the category of the message.
        /// </summary>
        [XmlAttribute]
        public string Category { get; set; }

        /// <summary>
        /// Returns the text of the message.
        /// </summary>
        /// <returns>The message text.</returns>
        public override string ToString()
        {
            // This returns Text as it is, so the result is null when no text is set.
            return Text;
        }
    }
}
