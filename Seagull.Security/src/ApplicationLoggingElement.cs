/*
 * Action element named "ApplicationLogging"; one constructor only sets the name, and the other
 * also reads the hex Actions attribute from a node.
 */
using System;
using System.Xml;

namespace Seagull.Security
{
    public class ApplicationLoggingElement : ApplicationActionElement
    {
        #region Constructors, Destructor
        public ApplicationLoggingElement(SecurityApplication application)
            : base(application)
        {
            XmlElementName = "ApplicationLogging";
        }

        public ApplicationLoggingElement(XmlNode elementNode, SecurityApplication application)
            : this(application)
        {
            // Throws if the node has no Actions attribute or the value is not plain hex; a "0x"
            // prefix is rejected.
            Actions = UInt32.Parse(elementNode.Attributes["Actions"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);
        }
        #endregion
    }
}
