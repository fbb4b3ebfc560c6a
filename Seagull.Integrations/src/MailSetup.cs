/*
 * XML-serializable mail settings; the constructor gives a Timeout of 100000 and new, non-null Pop3
 * and Smtp setups.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Seagull.Integrations
{
    [Serializable]
    [XmlRoot("MailSetup")]
    public class MailSetup
    {
        public MailSetup() 
        {
            Timeout = 100000;
            this.Pop3 = new Pop3Setup();
            this.Smtp = new SmtpSetup();
        }

        /// <summary>
        /// Because of DefaultValue, XmlSerializer leaves out Timeout when it equals 100000, and the
        /// constructor supplies that value again when the XML is read.
        /// </summary>
        [XmlAttribute]
        [System.ComponentModel.DefaultValue(100000)]
        public int Timeout { get; set; }

        [XmlElement(ElementName="Pop3Setup")]
        public Pop3Setup Pop3 { get; set; }

        [XmlElement(ElementName="SmtpSetup")]
        public SmtpSetup Smtp { get; set; }
    }
}
