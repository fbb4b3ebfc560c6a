/*
 * Serializable base for print actions that adds four opt-in Boolean flags choosing which print
 * results are returned. The flags are stored as XML attributes, and XmlSerializer omits each one
 * while it equals its false default.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Seagull.Integrations.Actions {

    [Serializable]
    public class PrintActionBase : IntegrationAction {

        /// <summary>
        /// Empty; the flags already start false as auto-property defaults.
        /// </summary>
        public void InitializeProperties_PrintActionBase() {
        }

        [DefaultValue(false)]
        [XmlAttribute]
        public Boolean ReturnPrintData {
            get;
            set;
        }

        [DefaultValue(false)]
        [XmlAttribute]
        public Boolean ReturnPrintSummary {
            get;
            set;
        }

        [DefaultValue(false)]
        [XmlAttribute]
        public Boolean ReturnLabelData {
            get;
            set;
        }

        [DefaultValue(false)]
        [XmlAttribute]
        public Boolean ReturnChecksum {
            get;
            set;
        }
    }
}
