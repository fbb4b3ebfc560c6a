/*
 * Base for per-application XML elements that pair a SecurityApplication with a 32-bit action mask.
 * Each subclass constructor sets the element name, and ToXml writes the application number and the
 * mask as attributes of that element.
 */
using System;
using System.Xml;

namespace Seagull.Security
{
    public abstract class ApplicationActionElement
    {
        #region Constructors, Destructor
        public ApplicationActionElement(SecurityApplication application)
        {
            Application = application;
        }
        #endregion

        #region Methods
        public virtual XmlElement ToXml(XmlDocument doc)
        {
            XmlElement application = doc.CreateElement(XmlElementName);

            application.SetAttribute("Application", ((int)Application).ToString());
            // The mask is written as eight uppercase hex digits (5 becomes "00000005"), the form
            // the subclasses parse back with AllowHexSpecifier.
            application.SetAttribute("Actions", this.Actions.ToString("X8"));

            return application;
        }
        #endregion

        #region Properties
        public SecurityApplication Application { get; set; }
        public UInt32 Actions { get; set; }
        #endregion

        protected String XmlElementName;
    }
}
