using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Seagull.Framework.Extensions;
using Seagull.Integrations.Properties;
using Seagull.Framework.Serialization;
using Seagull.Framework.Logging;
using Seagull.Integrations.LocalizationService;
using System.Xml.Serialization;
using System.Web.UI;
using System.Web.Script.Serialization;

namespace Seagull.Integrations
{
    /// <summary>
    /// Represents the ContentData which might be the output of actions and some other actions may use it as a input.
    /// </summary>
    [Serializable]
    [XmlRoot("ContentData")]
    public class ContentData
    {
        #region constants

        public const string Soap11URI = "http://schemas.xmlsoap.org/soap/envelope/";
        public const string Soap12URI = "http://www.w3.org/2003/05/soap-envelope";

        #endregion

        static Log _log = new Log();

        /// <summary>
        /// Initialize all the properties of ContentData.
        /// </summary>
        public void InitializeProperties_ContentData()
        {
            // This is called from the constructor. The values must stay equal to the DefaultValue
            // attributes on these properties so that omitted XML attributes read back correctly.
            ContentDataType = ContentDataType.Unstructured;
            DataInSoapMessage = false;
        }

        /// <summary>
        /// Sets or Gets a value that indicates what the ContentDataType is specified.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(ContentDataType.Unstructured)]
        public ContentDataType ContentDataType { get; set; }

        /// <summary>
        /// Sets or Gets a value that indicates whether input data is in soap message body.
        /// </summary>
        [DefaultValue(false)]
        [XmlAttribute]
        public bool DataInSoapMessage { get; set; }

        /// <summary>
        /// The default constructor to set the default value for the internal members.
        /// </summary>
        public ContentData()
        {
            InitializeProperties_ContentData();
        }
        
        /// <summary>
        /// Substitutes the variables in "contentData", optionally extracts the soap body, stores the whole result as "variableName"
        /// and, depending on ContentDataType, parses it as Xml or Json into further variables.
        /// </summary>
        /// <param name="contentData">If this value is null, the method will do nothing.</param>
        /// <param name="variables">Destination variable dictionary, the parsed result are saved in it. If it is null, throw exception.</param>
        /// <param name="variableName">The name under which the whole substituted content is stored, if not empty.</param>
        public void SaveToVariables(string contentData, VariableDictionary variables, string variableName)
        {
            // If string is empty or NULL, obviously do nothing
            if (contentData == null || (ContentDataType != ContentDataType.Unstructured && contentData == "")) { return; }

            // Variable dictionary is null, throw the exception.
            if (variables == null) { throw new ArgumentNullException("variables", "[Content Data] Variable Dictionary is NULL"); }

            // Substitution happens before SOAP extraction and parsing, so variable references
            // inside the raw text are expanded first. A null result becomes "", and "" in
            // XmlVariables or JsonVariables mode will make the parser throw.
            contentData = variables.Substitute(contentData) ?? "";

            if (DataInSoapMessage)
            {
                // This replaces the content with the inner XML of the Body element only. Both the
                // stored variable and the parsers see the body without its envelope.
                contentData = ParseSoapContentData(contentData);
            }

            // Firstly add the variable, its value is the whole input no matter whether its content dataype is XmlVariable or Unstructured.
            if (!String.IsNullOrEmpty(variableName))
            {
                // This runs before parsing, so a parsed key with the same name overwrites this
                // whole-content variable.
                variables.Add(variableName, contentData);
            }

            // Then parse the input if there specifies the Xml or Json data.
            switch (ContentDataType)
            {
                // Parse errors from LoadXml or JavaScriptSerializer are not caught and reach the
                // caller after the whole-content variable has already been added.
                case ContentDataType.XmlVariables:
                    ParseXmlContentData(contentData, variables);
                    break;
                case ContentDataType.JsonVariables:
                    ParseJsonContentData(contentData, variables);
                    break;
                default:
                    break;
            }
        }       

        /// <summary>
        /// The "xmlString" should be a valid Xml, "variableDictionary" is not NULL.
        /// To Create variable dictionary from Xml. The format of Xml data is below:
        /// 
        /// <Variables>
        ///     <Variable Name="cvar">ABC</variable>         
        ///     <Variable variable="var2" Name="propertyATTR">EF</Property>
        ///     <Variable Name="propertyHEAD">EF<Variable>
        /// <Variables>
        /// </summary>
        /// <param name="xmlString"></param>
        /// <param name="variables"></param>
        private void ParseXmlContentData(string xmlString, VariableDictionary variables)
        {
            string propertyName = String.Empty;
            string propertyValue = String.Empty;

            #region Load XmlDocument

            XmlDocument doc = new XmlDocument();
            // Setting XmlResolver to null stops LoadXml from fetching external DTDs or entities.
            doc.XmlResolver = null;

            doc.LoadXml(xmlString);

            #endregion

            #region Parse variable xml data, create dictionary (element value goes to variable value)

            // The relative path only matches a document whose root element is named Variables,
            // with Variable children directly under it and no namespace. Anything else yields no
            // variables and no error.
            XmlNodeList propertyNodeList = doc.SelectNodes("Variables/Variable");

            foreach (XmlNode node in propertyNodeList)
            {
                // Get the value of variable
                propertyValue = node.ValueString();

                // Get the name of variable
                propertyName = node.GetAttributeValue<string>("Name", "en-US");

                // If NULL, go to next element;
                if (!String.IsNullOrEmpty(propertyName))
                {
                    // A later element with the same Name wins; the earlier value is replaced after
                    // the warning.
                    if (variables.Contains(propertyName))
                    {
                        // warn duplicate variable will be overwritten
                        _log.Warning(String.Format("%{0}% is overwritten when %{0}% already exists in variable dictionary.", propertyName));
                    }

                    // Add it to the dictionary
                    variables.Add(propertyName, propertyValue);
                }
            }

            #endregion
        }

        /// <summary>
        /// Parses the specified SOAP XML string, returns the XML string in soap:body element.
        /// A soap envelope contains from 1 to 2 child elements, one is soap header, another is soap body.
        /// Throws an ArgumentException when the envelope is not valid.
        /// </summary>
        /// <param name="soapString"></param>
        /// <returns></returns>
        private string ParseSoapContentData(string soapString)
        {
            string prefixOfSoap = string.Empty;
            string soapNsUrl = string.Empty;

            #region Load XmlDocument

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;

            doc.LoadXml(soapString);

            #endregion

            #region Find the top element

            XmlNode topElement = null;

            // Leading comments, whitespace and the XML declaration are skipped to reach the first
            // element.
            for (int i = 0; i < doc.ChildNodes.Count; i++)
            {
                if (doc.ChildNodes[i].NodeType == XmlNodeType.Element)
                {
                    topElement = doc.ChildNodes[i];
                    break;
                }
            }     

            // If there is no top element, throw an exception
            if (topElement == null)
            {
                throw new ArgumentException(Resources.Msg_ContentDataType_SoapNoElementNode);
            }

            #endregion

            #region Verify if the top element has as namespace as prefix and namespace declaration, envelope is required

            string ParentNodeName = topElement.Name;

            // An unprefixed Envelope is rejected even if it declares a default SOAP namespace,
            // because the prefix is what is used to look up the namespace.
            int indexOfColon = topElement.Name.IndexOf(":");

            // Envelope element must be qualified in soap 1.2
            if (indexOfColon == -1)
            {
                throw new ArgumentException(Resources.Msg_ContentDataType_SoapFirstElementNotNamespaceQualified);
            }

            // Get the local name string
            int startIndex = indexOfColon + 1;
            string localName = ParentNodeName.Substring(startIndex, ParentNodeName.Length - startIndex);

            // Envelope element must exists
            if (localName != "Envelope")
            {
                throw new ArgumentException(Resources.Msg_ContentDataType_SoapEnvelopeIsNotOnTheTop);
            }

            #endregion

            #region Verify the namespace of Envelope element

            // Get the namespace prefix of "Envelope" element
            prefixOfSoap = ParentNodeName.Substring(0, indexOfColon);

            // Get the namespace url
            soapNsUrl = topElement.GetNamespaceOfPrefix(prefixOfSoap);

            // Verify the namespace of Envelope element
            if (soapNsUrl != Soap12URI && soapNsUrl != Soap11URI)
            {
                throw new ArgumentException(String.Format(Resources.Msg_ContentDataType_NamespaceIsInvalid, soapNsUrl));
            }

            #endregion

            #region Verify the child elements of Envelope

            Boolean hasInvalidChildren = false;

            XmlNode bodyElement = null;

            // nsmgr is filled but never queried below; matching is done by prefixed name strings.
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(new NameTable());

            nsmgr.AddNamespace(prefixOfSoap, soapNsUrl);

            // Soap Envelope has only one child
            if (topElement.ChildNodes.Count == 1)
            {
                bodyElement = topElement.ChildNodes[0];
            }
            else if (topElement.ChildNodes.Count == 2 ||
                (topElement.ChildNodes.Count > 2 && soapNsUrl == Soap11URI))
            {
                if (topElement.ChildNodes[0].Name != prefixOfSoap + ":Header")
                {
                    hasInvalidChildren = true;
                }

                // When there are two or more children, the body is expected at position 1,
                // directly after Header.
                bodyElement = topElement.ChildNodes[1];
            }
            else
            {
                hasInvalidChildren = true;
            }

            if (hasInvalidChildren)
            {
                throw new ArgumentException(Resources.Msg_ContentDataType_InvalidEnvelopeChild);
            }

            #endregion

            #region Find the body

            // Matching uses the literal prefix, so a Body bound to the same namespace under a
            // different prefix is rejected.
            if (bodyElement.Name != prefixOfSoap + ":Body")
            {
                throw new ArgumentException(Resources.Msg_ContentDataType_SoapBodyNotFound);
            }

            #endregion

            return bodyElement.InnerXml;

        }

        private void ParseJsonContentData(string jsonString, VariableDictionary variables)
        {
            JavaScriptSerializer jSerializer = new JavaScriptSerializer();

            // Only a flat JSON object with string values is accepted. Nested objects or arrays
            // make Deserialize throw. A JSON null literal gives a null dictionary, and the foreach
            // then throws.
            Dictionary<string, string> json = jSerializer.Deserialize<Dictionary<string, string>>(jsonString);

            foreach (KeyValuePair<string, string> item in json)
            {
                if (variables.Contains(item.Key))
                {
                    // warn duplicate variable will be overwritten
                    _log.Warning(String.Format("%{0}% is overwritten when %{0}% already exists in variable dictionary.", item.Key));
                }

                variables.Add(item.Key, item.Value);
            }
        }
    }
}
