/*
 * Holds the response document for a group of actions: it adds a version and a wait status to the
 * group response. It serializes to XML through its attributes and to JSON through ToJson. The raw
 * XML text property is excluded from both forms.
 */
using System;
using System.Xml.Serialization;
using System.Web.Script.Serialization;

namespace Seagull.Integrations
{
    /// <summary>Objektová reprezentácia XML dokumentu s výsledkami o vykonaní skupiny akcií.
    /// </summary>
    [Serializable()]
    [XmlRoot("IntegrationActionResponse", Namespace = "")]
    public class IntegrationActionResponse : ActionGroupResponse
    {
        #region ctor

        public IntegrationActionResponse()
        {
        }

        #endregion

        [XmlAttribute]
        public string Version { get; set; }

        [XmlAttribute]
        public WaitStatus WaitStatus { get; set; }

        /// <summary>
        /// Both XmlIgnore and ScriptIgnore apply, so this property never appears in the XML or the
        /// JSON output.
        /// </summary>
        [XmlIgnore(), ScriptIgnore()]
        public string XML { get; set; }


        /// <summary>
        /// A new JavaScriptSerializer is created on every call and serializes this object's public
        /// properties, leaving out XML.
        /// </summary>
        public string ToJson()
        {
            return new JavaScriptSerializer().Serialize(this);
        }
    }
}
