/*
 * Runs an XSLT transform as one integration step: source text from a DataTarget is transformed
 * with one of five embedded stylesheets or one given through the XSL property, then stored in
 * action variables and the response. OnRun picks the stylesheet by TransformType; only the custom
 * type goes through ReadXSLString, and XSLTransform compiles the chosen text into _xslTransform
 * and applies it. Variables are substituted into the result, which goes to Response or EventData
 * depending on Source, and to TransformOutputVariable when set. OnValidate and
 * GetOutputVariableInfoList apply the same Source and TransformType rules at design time.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.IO;
using Seagull.BtSystem.Support;
using Seagull.Framework;
using Seagull.Framework.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using Seagull.Integrations.Properties;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// Serialized as an XslTransformAction element: Source and XSL are child elements,
    /// TransformType and TransformOutputVariable are attributes, and Output and
    /// MinimumRequiredEdition are excluded from serialization. The embedded stylesheets are
    /// compile-time constants, so the saved XSL value only matters for the Custom transform type,
    /// the one case that reads it.
    /// </summary>
    [Serializable]
    [XmlRoot("XslTransformAction")]
    public class XslTransformAction : IntegrationAction
    {
        #region Constructors

        /// <summary>
        /// XmlSerializer calls this parameterless constructor before assigning whatever elements
        /// and attributes it finds, so every property absent from the saved XML keeps the value set
        /// by InitializeProperties_XslTransformAction.
        /// </summary>
        public XslTransformAction()
            : base()
        {
            // Source and XSL must be non-null once this returns, because ShouldSerializeSource,
            // ShouldSerializeXSL, OnValidate and GetOutputVariableInfoList call members on them
            // directly.
            InitializeProperties_XslTransformAction();
        }

        #endregion

        #region Private Members

        #region XSL Transform Text

        /// <summary>
        /// Converts Oracle WMS XML to BTXML
        /// </summary>
        private const string _oracleWMSToBTXML = @"<?xml version=""1.0""?>
<!-- Note: This XML must remain unformatted to be loaded correctly -->
<xsl:stylesheet version=""1.0"" xmlns:xsl=""http://www.w3.org/1999/XSL/Transform"">	
   <xsl:template match=""/"">
      <xsl:element name=""XMLScript"">
         <xsl:attribute name=""Version"">1.0</xsl:attribute>
         <!-- Default Print Attributes -->
         <xsl:for-each select=""labels"">
            <xsl:variable name=""default_FORMAT"" select=""@_FORMAT""/>
            <xsl:variable name=""default_JOBNAME"" select=""@_JOBNAME""/>
            <xsl:variable name=""default_QUANTITY"" select=""@_QUANTITY""/>
            <xsl:variable name=""default_PRINTERNAME"" select=""@_PRINTERNAME""/>
            <!-- Print Jobs -->
            <xsl:for-each select=""label"">
               <xsl:element name=""Command"">
                  <xsl:element name=""Print"">
                     <xsl:variable name=""job_FORMAT"">
                        <xsl:choose>
                           <xsl:when test=""@_FORMAT"">
                              <xsl:value-of select=""@_FORMAT""/>
                           </xsl:when>
                           <xsl:otherwise>
                              <xsl:value-of select=""$default_FORMAT""/>
                           </xsl:otherwise>
                        </xsl:choose>
                     </xsl:variable>
                     <xsl:variable name=""job_JOBNAME"">
                        <xsl:choose>
                           <xsl:when test=""@_JOBNAME"">
                              <xsl:value-of select=""@_JOBNAME""/>
                           </xsl:when>
                           <xsl:otherwise>
                              <xsl:value-of select=""$default_JOBNAME""/>
                           </xsl:otherwise>
                        </xsl:choose>
                     </xsl:variable>
                     <xsl:variable name=""job_QUANTITY"">
                        <xsl:choose>
                           <xsl:when test=""@_QUANTITY"">
                              <xsl:value-of select=""@_QUANTITY""/>
                           </xsl:when>
                           <xsl:otherwise>
                              <xsl:value-of select=""$default_QUANTITY""/>
                           </xsl:otherwise>
                        </xsl:choose>
                     </xsl:variable>
                     <xsl:variable name=""job_PRINTERNAME"">
                        <xsl:choose>
                           <xsl:when test=""@_PRINTERNAME"">
                              <xsl:value-of select=""@_PRINTERNAME""/>
                           </xsl:when>
                           <xsl:otherwise>
                              <xsl:value-of select=""$default_PRINTERNAME""/>
                           </xsl:otherwise>
                        </xsl:choose>
                     </xsl:variable>
                     <!-- Print Job Attributes -->
                     <xsl:if test = ""$job_JOBNAME!=''"" >
                        <xsl:attribute name=""JobName"">
                           <xsl:value-of select=""$job_JOBNAME""/>
                        </xsl:attribute>
                     </xsl:if>
                     <xsl:element name=""PrintSetup"">
                        <xsl:if test = ""$job_QUANTITY!=''"" >
                           <xsl:element name=""IdenticalCopiesOfLabel"">
                              <xsl:value-of select=""$job_QUANTITY""/>
                           </xsl:element>
                        </xsl:if>
                        <xsl:if test = ""$job_PRINTERNAME!=''"" >
                           <xsl:element name=""Printer"">
                              <xsl:value-of select=""$job_PRINTERNAME""/>
                           </xsl:element>
                        </xsl:if>
                     </xsl:element>
                     <xsl:variable name=""formatName"" select=""translate($job_FORMAT, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')""/>
                     <xsl:variable name=""filename"">
                        <xsl:choose>
                           <xsl:when test=""$formatName='seeded label default for lpn'"">%IntegrationFileFolder%LPN.btw</xsl:when>
                           <xsl:when test=""$formatName='seeded label default for lpn content'"">%IntegrationFileFolder%LPNCont.btw</xsl:when>
                           <xsl:when test=""$formatName='seeded label default for lpn summary'"">%IntegrationFileFolder%LPNSumm.btw</xsl:when>
                           <xsl:when test=""$formatName='seeded label default for material'"">%IntegrationFileFolder%Material.btw</xsl:when>
                           <xsl:when test=""$formatName='seeded label default for serial'"">%IntegrationFileFolder%Serial.btw</xsl:when>
                           <xsl:when test=""$formatName='seeded label default for location'"">%IntegrationFileFolder%Location.btw</xsl:when>
                           <xsl:when test=""$formatName='seeded label default for shipping'"">%IntegrationFileFolder%Shipping.btw</xsl:when>
                           <xsl:when test=""$formatName='seeded label default for shipping content'"">%IntegrationFileFolder%ShipCont.btw</xsl:when>
                           <xsl:when test=""$formatName='seeded label default for wip content'"">%IntegrationFileFolder%WIPCont.btw</xsl:when>
                           <xsl:when test=""$formatName='seeded label default for flow content'"">%IntegrationFileFolder%FlowCont.btw</xsl:when>
                           <xsl:otherwise>
                              <xsl:value-of select=""$formatName""/>
                           </xsl:otherwise>
                        </xsl:choose>
                     </xsl:variable>
                     <xsl:element name=""Format"">
                        <xsl:value-of select=""$filename""/>
                     </xsl:element>
                     <!-- Label data -->
                     <xsl:element name=""RecordSet"">
                        <xsl:attribute name=""Type"">btTextFile</xsl:attribute>
                        <xsl:attribute name=""AddIfNone"">true</xsl:attribute>
                        <xsl:attribute name=""Name"">Text File 1</xsl:attribute>
                        <xsl:element name=""Delimitation"">
                           <xsl:text>btDelimMixedQuoteAndComma</xsl:text>
                        </xsl:element>
                        <xsl:element name=""UseFieldNamesFromFirstRecord"">
                           <xsl:text>true</xsl:text>
                        </xsl:element>
                        <xsl:element name=""TextData"">
                           <xsl:text disable-output-escaping=""yes"">&#xa;&lt;![CDATA[&#xa;</xsl:text>
                           <!-- Headers -->
                           <xsl:for-each select=""variable"">
                              <xsl:text>&quot;</xsl:text>
                              <xsl:value-of select=""translate(@name, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')""/>
                              <xsl:text>&quot;</xsl:text>
                              <xsl:if test = ""not(position()=last())"" >
                                 <xsl:text>,</xsl:text>
                              </xsl:if>
                           </xsl:for-each>
                           <xsl:text disable-output-escaping=""yes"">&#xa;</xsl:text>
                           <!-- Records -->
                           <xsl:for-each select=""variable"">
                              <xsl:text>&quot;</xsl:text>
                              <xsl:call-template name=""string-replace"">
                                 <xsl:with-param name=""text"" select="".""/>
                                 <xsl:with-param name=""old"" select=""'&quot;'""/>
                                 <xsl:with-param name=""new"" select=""'&quot;&quot;'""/>
                              </xsl:call-template>
                              <xsl:text>&quot;</xsl:text>
                              <xsl:if test = ""not(position()=last())"" >
                                 <xsl:text>, </xsl:text>
                              </xsl:if>
                           </xsl:for-each>
                           <xsl:text disable-output-escaping=""yes"">&#xa;</xsl:text>
                           <xsl:text disable-output-escaping=""yes"">]]&gt;&#xa;</xsl:text>
                        </xsl:element>
                     </xsl:element>
                  </xsl:element>
               </xsl:element>
            </xsl:for-each>
         </xsl:for-each>
      </xsl:element>
   </xsl:template>
   <xsl:template name=""string-replace"">
      <xsl:param name=""text""/>
      <xsl:param name=""old""/>
      <xsl:param name=""new""/>
      <xsl:choose>
         <xsl:when test=""($old != '') and contains($text,$old)"">
            <xsl:variable name=""bufferBefore"" select=""substring-before($text,$old)""/>
            <xsl:variable name=""newBuffer"" select=""substring-after($text,$old)""/>
            <xsl:call-template name=""cdata-text"">
               <xsl:with-param name=""text"" select=""$bufferBefore""/>
            </xsl:call-template>
            <xsl:value-of select=""$new"" disable-output-escaping=""yes""/>
            <xsl:call-template name=""string-replace"">
               <xsl:with-param name=""text"" select=""$newBuffer""/>
               <xsl:with-param name=""old"" select=""$old""/>
               <xsl:with-param name=""new"" select=""$new""/>
            </xsl:call-template>
         </xsl:when>
         <xsl:otherwise>
            <xsl:call-template name=""cdata-text"">
               <xsl:with-param name=""text"" select=""$text""/>
            </xsl:call-template>
         </xsl:otherwise>
      </xsl:choose>
   </xsl:template>
   <xsl:template name=""cdata-text"">
      <xsl:param name=""text""/>
      <xsl:choose>
         <xsl:when test=""contains($text, ']]&gt;')"">
            <xsl:value-of select=""substring-before($text, ']]&gt;')"" disable-output-escaping=""yes""/>
            <xsl:text disable-output-escaping=""yes"">]]]]&gt;&lt;![CDATA[&gt;</xsl:text>
            <xsl:call-template name=""cdata-text"">
               <xsl:with-param name=""text"" select=""substring-after($text, ']]&gt;')""/>
            </xsl:call-template>
         </xsl:when>
         <xsl:otherwise>
            <xsl:value-of select=""$text"" disable-output-escaping=""yes""/>
         </xsl:otherwise>
      </xsl:choose>
   </xsl:template>
</xsl:stylesheet>";

        /// <summary>
        /// Converts SAP Auto ID Infrastructure (AII) XML to BTXML
        /// </summary>
        private const string _sapAIIToBTXML = @"<?xml version=""1.0""?>
<xsl:stylesheet version=""1.0"" xmlns:xsl=""http://www.w3.org/1999/XSL/Transform"">
   <xsl:template match=""/"">
      <!-- XMLScript Level -->
      <xsl:element name=""XMLScript"">
         <xsl:attribute name=""Version"">1.0</xsl:attribute>
         <xsl:text></xsl:text>
         <xsl:for-each select=""Command/WriteTagData"">
            <!-- Print Job Level -->
            <xsl:for-each select=""Item"">
               <xsl:element name=""Command"">
                  <xsl:element name=""Print"">
                     <xsl:if test=""FieldList/@jobName"">
                        <xsl:attribute name=""JobName"">
                           <xsl:value-of select=""FieldList/@jobName""/>
                        </xsl:attribute></xsl:if>
                     <!-- Print Format -->
                     <xsl:if test=""FieldList/@format"">
                        <xsl:element name=""Format"">
                           <xsl:value-of select=""FieldList/@format""/>
                        </xsl:element>
                     </xsl:if>
                     <!-- Print Setup -->
                     <xsl:element name =""PrintSetup"">
                        <!-- Printer -->
                        <!--<xsl:if test = ""$Printer_var"">-->
                        <xsl:if test= ""../@readerID"">
                           <xsl:element name=""Printer"">
                              <xsl:value-of select=""../@readerID""/>
                           </xsl:element>
                        </xsl:if>
                        <!-- Number of Copies -->
                        <xsl:if test=""FieldList/@quantity"">
                           <xsl:element name=""IdenticalCopiesOfLabel"">
                              <xsl:value-of select=""FieldList/@quantity""/>
                           </xsl:element>
                        </xsl:if>
                     </xsl:element>
                     <!-- Search out the field names and write out a record set header and data -->
                     <xsl:element name=""RecordSet"">
                        <xsl:attribute name=""Type"">btTextFile</xsl:attribute>
                        <xsl:attribute name=""AddIfNone"">true</xsl:attribute>
                        <xsl:attribute name=""Name"">Text File 1</xsl:attribute>
                        <xsl:element name=""Delimitation"">
                           <xsl:text>btDelimMixedQuoteAndComma</xsl:text>
                        </xsl:element>
                        <xsl:element name=""UseFieldNamesFromFirstRecord"">
                           <xsl:text>true</xsl:text>
                        </xsl:element>
                        <xsl:element name=""TextData"">
                           <xsl:text disable-output-escaping=""yes"">&lt;![CDATA[ &#xA;</xsl:text>
                           <!-- Headers -->
                           <xsl:for-each select=""FieldList/Field"">
                              <xsl:text>&quot;</xsl:text>
                              <xsl:call-template name=""cdata-text"">
                                 <xsl:with-param name=""text"" select=""@name""/>
                              </xsl:call-template>
                              <xsl:text>&quot;</xsl:text>
                              <xsl:if test = ""not(position()=last())"" >
                                 <xsl:text>, </xsl:text>
                              </xsl:if>
                           </xsl:for-each>
                           <xsl:text>&#xA;</xsl:text>
                           <!-- Records -->
                           <xsl:for-each select=""FieldList/Field"">
                              <xsl:text>&quot;</xsl:text>
                              <xsl:call-template name=""string-replace"">
                                 <xsl:with-param name=""text"" select="".""/>
                                 <xsl:with-param name=""old"" select=""'&quot;'""/>
                                 <xsl:with-param name=""new"" select=""'&quot;&quot;'""/>
                              </xsl:call-template>
                              <xsl:text>&quot;</xsl:text>
                              <xsl:if test = ""not(position()=last())"" >
                                 <xsl:text>, </xsl:text>
                              </xsl:if>
                           </xsl:for-each>
                           <xsl:text>&#xA;</xsl:text>
                           <xsl:text disable-output-escaping=""yes"">]]&gt;</xsl:text>
                        </xsl:element>
                     </xsl:element>
                  </xsl:element>
               </xsl:element>
            </xsl:for-each>
         </xsl:for-each>
      </xsl:element>
   </xsl:template>
   <xsl:template name=""string-replace"">
      <xsl:param name=""text""/>
      <xsl:param name=""old""/>
      <xsl:param name=""new""/>
      <xsl:choose>
         <xsl:when test=""($old != '') and contains($text,$old)"">
            <xsl:variable name=""bufferBefore"" select=""substring-before($text,$old)""/>
            <xsl:variable name=""newBuffer"" select=""substring-after($text,$old)""/>
            <xsl:call-template name=""cdata-text"">
               <xsl:with-param name=""text"" select=""$bufferBefore""/>
            </xsl:call-template>
            <xsl:value-of select=""$new"" disable-output-escaping=""yes""/>
            <xsl:call-template name=""string-replace"">
               <xsl:with-param name=""text"" select=""$newBuffer""/>
               <xsl:with-param name=""old"" select=""$old""/>
               <xsl:with-param name=""new"" select=""$new""/>
            </xsl:call-template>
         </xsl:when>
         <xsl:otherwise>
            <xsl:call-template name=""cdata-text"">
               <xsl:with-param name=""text"" select=""$text""/>
            </xsl:call-template>
         </xsl:otherwise>
      </xsl:choose>
   </xsl:template>
   <xsl:template name=""cdata-text"">
      <xsl:param name=""text""/>
      <xsl:choose>
         <xsl:when test=""contains($text, ']]&gt;')"">
            <xsl:value-of select=""substring-before($text, ']]&gt;')"" disable-output-escaping=""yes""/>
            <xsl:text disable-output-escaping=""yes"">]]]]&gt;&lt;![CDATA[&gt;</xsl:text>
            <xsl:call-template name=""cdata-text"">
               <xsl:with-param name=""text"" select=""substring-after($text, ']]&gt;')""/>
            </xsl:call-template>
         </xsl:when>
         <xsl:otherwise>
            <xsl:value-of select=""$text"" disable-output-escaping=""yes""/>
         </xsl:otherwise>
      </xsl:choose>
   </xsl:template>
</xsl:stylesheet>";

        /// <summary>
        /// Converts IBM WebSphere XML to BTXML
        /// </summary>
        private const string _webSphere2BTXML = @"<?xml version=""1.0""?>
<!-- Note: This XML must remain unformatted to be loaded correctly -->
<xsl:stylesheet version=""1.0"" xmlns:xsl=""http://www.w3.org/1999/XSL/Transform"">
  <xsl:template match=""/"">
    <xsl:element name=""XMLScript"">
      <xsl:attribute name=""Version"">2.0</xsl:attribute>
      <!-- Default Print Attributes -->
      <xsl:for-each select=""labels"">
        <xsl:variable name=""default_FORMAT"" select=""@_FORMAT""/>
        <xsl:variable name=""default_JOBNAME"" select=""@_JOBNAME""/>
        <xsl:variable name=""default_QUANTITY"" select=""@_DUPLICATES""/>
        <xsl:variable name=""default_PRINTERNAME"" select=""@_PRINTERNAME""/>      
        <!-- Print Jobs -->
        <xsl:for-each select=""label"">
          <xsl:element name=""Command"">
            <xsl:element name=""Print"">
              <xsl:variable name=""job_FORMAT"">
                <xsl:choose>
                  <xsl:when test=""@_FORMAT"">
                    <xsl:value-of select=""@_FORMAT""/>
                  </xsl:when>
                  <xsl:otherwise>
                    <xsl:value-of select=""$default_FORMAT""/>
                  </xsl:otherwise>
                </xsl:choose>
              </xsl:variable>
              <xsl:variable name=""job_JOBNAME"">
                <xsl:choose>
                  <xsl:when test=""@_JOBNAME"">
                    <xsl:value-of select=""@_JOBNAME""/>
                  </xsl:when>
                  <xsl:otherwise>
                    <xsl:value-of select=""$default_JOBNAME""/>
                  </xsl:otherwise>
                </xsl:choose>
              </xsl:variable>
              <xsl:variable name=""job_QUANTITY"">
                <xsl:choose>
                  <xsl:when test=""@_DUPLICATES"">
                    <xsl:value-of select=""@_DUPLICATES""/>
                  </xsl:when>
                  <xsl:otherwise>
                    <xsl:value-of select=""$default_QUANTITY""/>
                  </xsl:otherwise>
                </xsl:choose>
              </xsl:variable>
              <xsl:variable name=""job_PRINTERNAME"">
                <xsl:choose>
                  <xsl:when test=""@_PRINTERNAME"">
                    <xsl:value-of select=""@_PRINTERNAME""/>
                  </xsl:when>
                  <xsl:otherwise>
                    <xsl:value-of select=""$default_PRINTERNAME""/>
                  </xsl:otherwise>
                </xsl:choose>
              </xsl:variable>
              <!-- Print Job Attributes -->
              <xsl:if test = ""$job_JOBNAME!=''"" >
                <xsl:attribute name=""JobName"">
                  <xsl:value-of select=""$job_JOBNAME""/>
                </xsl:attribute>
              </xsl:if>
              <xsl:attribute name=""WaitForJobToComplete"">false</xsl:attribute>
              <xsl:element name=""PrintSetup"">
                <xsl:if test = ""$job_QUANTITY!=''"" >
                  <xsl:element name=""IdenticalCopiesOfLabel"">
                    <xsl:value-of select=""$job_QUANTITY""/>
                  </xsl:element>
                </xsl:if>
                <xsl:if test = ""$job_PRINTERNAME!=''"" >
                  <xsl:element name=""Printer"">
                    <xsl:value-of select=""$job_PRINTERNAME""/>
                  </xsl:element>
                </xsl:if>
              </xsl:element>
              <xsl:variable name=""formatName"" select=""translate($job_FORMAT, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')""/>
              <xsl:variable name=""filename"">
                <xsl:value-of select=""$formatName""/>
              </xsl:variable>
              <xsl:element name=""Format"">
                <xsl:value-of select=""$filename""/>
              </xsl:element>
              <!-- Label data -->
              <xsl:element name=""RecordSet"">
                <xsl:attribute name=""Type"">btTextFile</xsl:attribute>
                <xsl:attribute name=""AddIfNone"">true</xsl:attribute>
                <xsl:attribute name=""Name"">Text File 1</xsl:attribute>
                <xsl:element name=""Delimitation"">
                  <xsl:text>btDelimMixedQuoteAndComma</xsl:text>
                </xsl:element>
                <xsl:element name=""UseFieldNamesFromFirstRecord"">
                  <xsl:text>true</xsl:text>
                </xsl:element>
                <xsl:element name=""TextData"">
                  <xsl:text disable-output-escaping=""yes"">&#xa;&lt;![CDATA[&#xa;</xsl:text>
                  <!-- Headers -->
                  <xsl:for-each select=""variable"">
                    <xsl:text>&quot;</xsl:text>
                    <xsl:value-of select=""translate(@name, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')""/>
                    <xsl:text>&quot;</xsl:text>
                    <xsl:if test = ""not(position()=last())"" >
                      <xsl:text>,</xsl:text>
                    </xsl:if>
                  </xsl:for-each>
                  <xsl:text disable-output-escaping=""yes"">&#xa;</xsl:text>
                  <!-- Records -->
                  <xsl:for-each select=""variable"">
                    <xsl:text>&quot;</xsl:text>
                    <xsl:call-template name=""string-replace"">
                      <xsl:with-param name=""text"" select="".""/>
                      <xsl:with-param name=""old"" select=""'&quot;'""/>
                      <xsl:with-param name=""new"" select=""'&quot;&quot;'""/>
                    </xsl:call-template>
                    <xsl:text>&quot;</xsl:text>
                    <xsl:if test = ""not(position()=last())"" >
                      <xsl:text>, </xsl:text>
                    </xsl:if>
                  </xsl:for-each>
                  <xsl:text disable-output-escaping=""yes"">&#xa;</xsl:text>
                  <xsl:text disable-output-escaping=""yes"">]]&gt;&#xa;</xsl:text>
                </xsl:element>
              </xsl:element>
            </xsl:element>
          </xsl:element>
        </xsl:for-each>
      </xsl:for-each>
    </xsl:element>
  </xsl:template>
  <xsl:template name=""string-replace"">
    <xsl:param name=""text""/>
    <xsl:param name=""old""/>
    <xsl:param name=""new""/>
    <xsl:choose>
      <xsl:when test=""($old != '') and contains($text,$old)"">
        <xsl:variable name=""bufferBefore"" select=""substring-before($text,$old)""/>
        <xsl:variable name=""newBuffer"" select=""substring-after($text,$old)""/>
        <xsl:call-template name=""cdata-text"">
          <xsl:with-param name=""text"" select=""$bufferBefore""/>
        </xsl:call-template><xsl:value-of select=""$new"" disable-output-escaping=""yes""/>
        <xsl:call-template name=""string-replace"">
          <xsl:with-param name=""text"" select=""$newBuffer""/>
          <xsl:with-param name=""old"" select=""$old""/>
		  <xsl:with-param name=""new"" select=""$new""/>
        </xsl:call-template>
      </xsl:when>
      <xsl:otherwise>
        <xsl:call-template name=""cdata-text"">
          <xsl:with-param name=""text"" select=""$text""/>
        </xsl:call-template>
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>
  <xsl:template name=""cdata-text"">
    <xsl:param name=""text""/>
    <xsl:choose>
      <xsl:when test=""contains($text, ']]&gt;')"">
        <xsl:value-of select=""substring-before($text, ']]&gt;')"" disable-output-escaping=""yes""/>
        <xsl:text disable-output-escaping=""yes"">]]]]&gt;&lt;![CDATA[&gt;</xsl:text>
        <xsl:call-template name=""cdata-text"">
          <xsl:with-param name=""text"" select=""substring-after($text, ']]&gt;')""/>
        </xsl:call-template>
      </xsl:when>
      <xsl:otherwise>
        <xsl:value-of select=""$text"" disable-output-escaping=""yes""/>
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>";

        /// <summary>
        /// Converts IBM WebSphere XML to BTXML, requesting Print Status
        /// </summary>
        private const string _webSphere2BTXMLPrintStatus = @"<?xml version=""1.0""?>
<!-- Note: This XML must remain unformatted to be loaded correctly -->
<xsl:stylesheet version=""1.0"" xmlns:xsl=""http://www.w3.org/1999/XSL/Transform"">
  <xsl:template match=""/"">
    <xsl:element name=""XMLScript"">
      <xsl:attribute name=""Version"">2.0</xsl:attribute>
      <!-- PrintJob Time Out Selection -->
      <xsl:variable name=""job_PrintJobTimeOut"">
        <xsl:choose>
          <xsl:when test=""'%PrintJobTimeOut%' = ''"">
            <xsl:text>60000</xsl:text>
          </xsl:when>
          <xsl:otherwise>
            <xsl:text>%PrintJobTimeOut%</xsl:text>
          </xsl:otherwise>
        </xsl:choose>
      </xsl:variable>     
      <!-- Default Print Attributes -->
      <xsl:for-each select=""labels"">
        <xsl:variable name=""default_FORMAT"" select=""@_FORMAT""/>
        <xsl:variable name=""default_JOBNAME"" select=""@_JOBNAME""/>
        <xsl:variable name=""default_QUANTITY"" select=""@_DUPLICATES""/>
        <xsl:variable name=""default_PRINTERNAME"" select=""@_PRINTERNAME""/>            
        <!-- Print Jobs -->
        <xsl:for-each select=""label"">
          <xsl:element name=""Command"">
            <xsl:element name=""Print"">
              <xsl:variable name=""job_FORMAT"">
                <xsl:choose>
                  <xsl:when test=""@_FORMAT"">
                    <xsl:value-of select=""@_FORMAT""/>
                  </xsl:when>
                  <xsl:otherwise>
                    <xsl:value-of select=""$default_FORMAT""/>
                  </xsl:otherwise>
                </xsl:choose>
              </xsl:variable>
              <xsl:variable name=""job_JOBNAME"">
                <xsl:choose>
                  <xsl:when test=""@_JOBNAME"">
                    <xsl:value-of select=""@_JOBNAME""/>
                  </xsl:when>
                  <xsl:otherwise>
                    <xsl:value-of select=""$default_JOBNAME""/>
                  </xsl:otherwise>
                </xsl:choose>
              </xsl:variable>
              <xsl:variable name=""job_QUANTITY"">
                <xsl:choose>
                  <xsl:when test=""@_DUPLICATES"">
                    <xsl:value-of select=""@_DUPLICATES""/>
                  </xsl:when>
                  <xsl:otherwise>
                    <xsl:value-of select=""$default_QUANTITY""/>
                  </xsl:otherwise>
                </xsl:choose>
              </xsl:variable>
              <xsl:variable name=""job_PRINTERNAME"">
                <xsl:choose>
                  <xsl:when test=""@_PRINTERNAME"">
                    <xsl:value-of select=""@_PRINTERNAME""/>
                  </xsl:when>
                  <xsl:otherwise>
                    <xsl:value-of select=""$default_PRINTERNAME""/>
                  </xsl:otherwise>
                </xsl:choose>
              </xsl:variable>
              <!-- Print Job Attributes -->
              <xsl:if test = ""$job_JOBNAME!=''"" >
                <xsl:attribute name=""JobName"">
                  <xsl:value-of select=""$job_JOBNAME""/>
                </xsl:attribute>
              </xsl:if>
              <xsl:attribute name=""WaitForJobToComplete"">true</xsl:attribute>
              <xsl:attribute name=""Timeout"">
                <xsl:value-of select=""$job_PrintJobTimeOut""/>               
              </xsl:attribute>
              <xsl:attribute name=""ReturnPrintData"">true</xsl:attribute>
              <xsl:attribute name=""ReturnSummary"">true</xsl:attribute>
              <xsl:attribute name=""ReturnLabelData"">true</xsl:attribute>
              <xsl:attribute name=""ReturnChecksum"">true</xsl:attribute>
              <xsl:element name=""PrintSetup"">
                <xsl:if test = ""$job_QUANTITY!=''"" >
                  <xsl:element name=""IdenticalCopiesOfLabel"">
                    <xsl:value-of select=""$job_QUANTITY""/>
                  </xsl:element>
                </xsl:if>
                <xsl:if test = ""$job_PRINTERNAME!=''"" >
                  <xsl:element name=""Printer"">
                    <xsl:value-of select=""$job_PRINTERNAME""/>
                  </xsl:element>
                </xsl:if>
              </xsl:element>
              <xsl:variable name=""formatName"" select=""translate($job_FORMAT, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')""/>
              <xsl:variable name=""filename"">
                <xsl:value-of select=""$formatName""/>
              </xsl:variable>
              <xsl:element name=""Format"">
                <xsl:value-of select=""$filename""/>
              </xsl:element>
              <!-- Label data -->
              <xsl:element name=""RecordSet"">
                <xsl:attribute name=""Type"">btTextFile</xsl:attribute>
                <xsl:attribute name=""AddIfNone"">true</xsl:attribute>
                <xsl:attribute name=""Name"">Text File 1</xsl:attribute>
                <xsl:element name=""Delimitation"">
                  <xsl:text>btDelimMixedQuoteAndComma</xsl:text>
                </xsl:element>
                <xsl:element name=""UseFieldNamesFromFirstRecord"">
                  <xsl:text>true</xsl:text>
                </xsl:element>
                <xsl:element name=""TextData"">
                  <xsl:text disable-output-escaping=""yes"">&#xa;&lt;![CDATA[&#xa;</xsl:text>
                  <!-- Headers -->
                  <xsl:for-each select=""variable"">
                    <xsl:text>&quot;</xsl:text>
                    <xsl:value-of select=""translate(@name, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')""/>
                    <xsl:text>&quot;</xsl:text>
                    <xsl:if test = ""not(position()=last())"" >
                      <xsl:text>,</xsl:text>
                    </xsl:if>
                  </xsl:for-each>
                  <xsl:text disable-output-escaping=""yes"">&#xa;</xsl:text>
                  <!-- Records -->
                  <xsl:for-each select=""variable"">
                    <xsl:text>&quot;</xsl:text>
                    <xsl:call-template name=""string-replace"">
                      <xsl:with-param name=""text"" select="".""/>
                      <xsl:with-param name=""old"" select=""'&quot;'""/>
                      <xsl:with-param name=""new"" select=""'&quot;&quot;'""/>
                    </xsl:call-template>
                    <xsl:text>&quot;</xsl:text>
                    <xsl:if test = ""not(position()=last())"" >
                      <xsl:text>, </xsl:text>
                    </xsl:if>
                  </xsl:for-each>
                  <xsl:text disable-output-escaping=""yes"">&#xa;</xsl:text>
                  <xsl:text disable-output-escaping=""yes"">]]&gt;&#xa;</xsl:text>
                </xsl:element>
              </xsl:element>
            </xsl:element>
          </xsl:element>
        </xsl:for-each>
      </xsl:for-each>
    </xsl:element>
  </xsl:template>
  <xsl:template name=""string-replace"">
    <xsl:param name=""text""/>
    <xsl:param name=""old""/>
    <xsl:param name=""new""/>
    <xsl:choose>
      <xsl:when test=""($old != '') and contains($text,$old)"">
        <xsl:variable name=""bufferBefore"" select=""substring-before($text,$old)""/>
        <xsl:variable name=""newBuffer"" select=""substring-after($text,$old)""/>
        <xsl:call-template name=""cdata-text"">
          <xsl:with-param name=""text"" select=""$bufferBefore""/>
        </xsl:call-template><xsl:value-of select=""$new"" disable-output-escaping=""yes""/>
        <xsl:call-template name=""string-replace"">
          <xsl:with-param name=""text"" select=""$newBuffer""/>
          <xsl:with-param name=""old"" select=""$old""/>
		  <xsl:with-param name=""new"" select=""$new""/>
        </xsl:call-template>
      </xsl:when>
      <xsl:otherwise>
        <xsl:call-template name=""cdata-text"">
          <xsl:with-param name=""text"" select=""$text""/>
        </xsl:call-template>
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>
  <xsl:template name=""cdata-text"">
    <xsl:param name=""text""/>
    <xsl:choose>
      <xsl:when test=""contains($text, ']]&gt;')"">
        <xsl:value-of select=""substring-before($text, ']]&gt;')"" disable-output-escaping=""yes""/>
        <xsl:text disable-output-escaping=""yes"">]]]]&gt;&lt;![CDATA[&gt;</xsl:text>
        <xsl:call-template name=""cdata-text"">
          <xsl:with-param name=""text"" select=""substring-after($text, ']]&gt;')""/>
        </xsl:call-template>
      </xsl:when>
      <xsl:otherwise>
        <xsl:value-of select=""$text"" disable-output-escaping=""yes""/>
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>";

        /// <summary>
        /// Converts BTXML Response Summary (Status) to IBM WebSphere XML
        /// </summary>
        private const string _bTXMLToWebSphere = @"<?xml version=""1.0""?>
<!--Print Job Status-->
<xsl:stylesheet version=""1.0"" xmlns:xsl=""http://www.w3.org/1999/XSL/Transform"">
  <xsl:output omit-xml-declaration=""yes"" method=""xml""/>
  <xsl:template match=""/"">
    <xsl:text disable-output-escaping=""yes"">RfidWrite/signal/labelprint/job/status&amp;eventtopic=ibmse/</xsl:text>
    <xsl:value-of select=""Response/Command/Print/PrintData/Summary/Printer""/>
    <xsl:text disable-output-escaping=""yes"">/RfidWrite/signal/labelprint/job/status&amp;eventxml=</xsl:text>
    <xsl:element name=""CommonBaseEvent"">
      <xsl:element name =""extendedDataElements"">
        <xsl:attribute name=""name"">ibmse_payloadMetaData</xsl:attribute>
        <xsl:attribute name=""type"">noValue</xsl:attribute>
      </xsl:element>
      <xsl:element name=""extendedDataElements"">
        <xsl:attribute name=""name"">ibmse_payload</xsl:attribute>
        <xsl:attribute name=""type"">string</xsl:attribute>
        <xsl:element name=""values"">com.ibm.sensorevent.model.payload.Payload</xsl:element>
        <xsl:element name=""children"">
          <xsl:attribute name=""name"">RfidWrite/signal/labelprint/job/status</xsl:attribute>
          <xsl:attribute name=""type"">noValue</xsl:attribute>
          <xsl:element name=""children"">
            <xsl:attribute name=""name"">STATUS</xsl:attribute>
            <xsl:attribute name=""type"">string</xsl:attribute>
            <!--Message Status Here -->
            <xsl:element name=""values"">
              <xsl:value-of select=""Response/Command/Print/@JobLastStatus""/>
            </xsl:element>
          </xsl:element>
          <xsl:element name=""children"">
            <xsl:attribute name=""name"">JOBID</xsl:attribute>
            <xsl:attribute name=""type"">string</xsl:attribute>
            <xsl:element name=""values"">
              <xsl:value-of select=""Response/Command/Print/@JobName""/>
            </xsl:element>
          </xsl:element>
        </xsl:element>
      </xsl:element>
    </xsl:element>
  </xsl:template>
</xsl:stylesheet>";

        #endregion

        /// <summary>
        /// Compiled stylesheet owned by this instance. XSLTransform loads it again on every call,
        /// so each run recompiles its stylesheet text and each load replaces whatever stylesheet
        /// the previous run left behind.
        /// </summary>
        private XslCompiledTransform _xslTransform = new XslCompiledTransform();
        /// <summary>
        /// Backing store for Output. OnRun repoints it at the DataTarget of the action instance
        /// being run, so after a run this instance and that action share one Output object.
        /// </summary>
        private DataTarget _output = new DataTarget();

        #endregion

        #region Public Member

        /// <summary>
        /// Property value(s) cleared at load
        /// </summary>
        public void InitializeProperties_XslTransformAction()
        {
            // Custom is the starting type and the only one for which the XSL property is read at
            // run time and checked by OnValidate.
            TransformType = XslTransformType.Custom;
            // Empty DataTargets rather than null, since the ShouldSerialize methods and OnValidate
            // dereference these properties without a null check.
            Source = new DataTarget();
            XSL = new DataTarget();
            // Name must be assigned before the next line: TypeName is built from Name, so swapping
            // the two would build TypeName from whatever Name held before.
            Name = Resources.DefaultValue_XSLStyleSheetAction_Name;
            TypeName = MakeActionTypeName(Name);
            // Must match the [DefaultValue("EventData")] on the property. XmlSerializer omits the
            // attribute when the value equals that default, and on load the absent attribute
            // leaves this constructor value. If they differed, say the constructor set "X", a user
            // value of "EventData" would be saved as nothing and reload as "X".
            TransformOutputVariable = "EventData";
        }

        /// <summary>
        /// Gets or sets the data to transform
        /// </summary>
        [XmlElement]
        public DataTarget Source { get; set; }


        /// <summary>
        /// Gets or sets the XSL stylesheet used to perform the transformation
        /// </summary>
        [XmlElement]
        public DataTarget XSL { get; set; }


        /// <summary>
        /// Gets or sets the transform type to use
        /// </summary>
        [DefaultValue(XslTransformType.Custom)]
        [XmlAttribute]
        public XslTransformType TransformType { get; set; }

        /// <summary>
        /// Names an extra variable that OnRun also writes the output to, plus a result property of
        /// the same name; null, empty or whitespace turns both writes off. With the default
        /// "EventData" and a non-Response source, EventData is written once by the
        /// Response/EventData branch and again by this setting.
        /// </summary>
        [XmlAttribute]
        [DefaultValue("EventData")]
        public string TransformOutputVariable { get; set; }

        /// <summary>
        /// Determines whether the Source property should be serialized.
        /// </summary>
        /// <returns><c>true</c> if the Source property should be serialized; <c>false</c> otherwise.</returns>
        public bool ShouldSerializeSource()
        {
            // Source is written only when at least one of its three parts, data system, value or
            // byte value, would itself be serialized; when none would be, the Source element is
            // left out of the saved XML.
            return Source.ShouldSerializeDataSystem() || Source.ShouldSerializeValue() || Source.ShouldSerializeValueBytes();
        }


        /// <summary>
        /// Determines whether the XSL property should be serialized.
        /// </summary>
        /// <returns><c>true</c> if the XSL property should be serialized; <c>false</c> otherwise.</returns>
        public bool ShouldSerializeXSL()
        {
            // Same three-part rule as ShouldSerializeSource, applied to XSL. The built-in
            // transform types never read XSL, so for them nothing at run time depends on whether
            // it is saved.
            return XSL.ShouldSerializeDataSystem() || XSL.ShouldSerializeValue() || XSL.ShouldSerializeValueBytes();
        }

        /// <summary>
        /// Provides access to the data that results from a successful transformation
        /// </summary>
        [XmlIgnore]
        public DataTarget Output
        {
            get
            {
                // Both accessors lock on the DataTarget referenced by _output at the moment of the
                // call.
                lock (_output)
                {
                    return _output;
                }
            }
            // Private setter: only OnRun changes which DataTarget Output refers to, once before
            // and once after the transform.
            private set
            {
                lock (_output)
                {
                    _output = value;
                }
            }
        }

        /// <summary>
        /// Gets an enumerated value that specifies the minimum required edition
        /// under which this action can run.
        /// </summary>
        [XmlIgnore]
        public override BtEdition MinimumRequiredEdition
        {
            get
            {
                // The same edition is reported for every TransformType, including custom
                // stylesheets.
                return BtEdition.Basic;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Will read the XSL given in any format (inline, attached item, or from file) and assign it to a string and correct any legacy naming errors.
        /// </summary>
        /// <param name="actionContext"></param>
        /// <returns></returns>
        private string ReadXSLString(ActionContext actionContext)
        {
            // Any exception from path substitution, file loading, legacy-name correction or
            // variable substitution ends up in the catch below, which logs it and rethrows.
            try
            {
                // read the input value
                string xslText = string.Empty;

                // Determine if the "xsl" is from a file.
                string xslPath = actionContext.Variables.Substitute(XSL.Path);
                // A path that substitutes to empty, or that names no existing file, falls back to
                // the inline Value without any message; for example, a configured file that has
                // since been removed silently uses whatever inline XSL was saved with the action.
                if (!string.IsNullOrEmpty(xslPath) && File.Exists(xslPath))
                {
                    // If so, load the XSL from the file 
                    XmlDocument xml = new XmlDocument();
                    // With a null resolver, external entities and DTD references in the stylesheet
                    // file are not fetched while the document loads.
                    xml.XmlResolver = null;
                    xml.Load(xslPath);
                    // InnerXml reserializes the parsed document, so the text passed on is the
                    // document as parsed, including its XML declaration if it had one, rather than
                    // the raw file bytes. Legacy variable names are corrected on that text, and
                    // the inline-Value branch applies the same correction.
                    xslText = VariableNames.CorrectLegacyNames(xml.InnerXml);
                }
                else
                {
                    // otherwise, read the value directly from the "value" property
                    xslText = VariableNames.CorrectLegacyNames(((string)XSL.Value));
                }

                // return the contents of the XSL
                return XSL.SubstituteVariables ? actionContext.Variables.SubstituteTwice(xslText) : xslText;
            }
            catch (Exception ex)
            {
                // The logged entry names this action and carries the original exception text; the
                // bare rethrow then keeps the original exception and its stack trace for the
                // caller.
                WriteMessage(actionContext,
                    ActionMessageLevel.Error,
                    Resources.Msg_XSLTransformAction_FailedToLoadXSL,
                    DisplayName,
                    ex.Message);
                // The error is rethrown so the run fails instead of passing the input through
                // untransformed.
                throw;
            }

        }

        /// <summary>
        /// Transforms the specified with XML with the specified XSL, and then returns the transformed result.
        /// </summary>
        /// <param name="xslString">The XSL string containing the XSL transform.</param>
        /// <param name="inputXML">The input XML to transform.</param>
        /// <param name="actionContext">The action context.</param>
        /// <returns>The result of transforming the XML document.</returns>
        private string XSLTransform(string xslString, string inputXML, ActionContext actionContext)
        {

            // An empty stylesheet or empty input returns the input unchanged and nothing is
            // transformed. A stylesheet that ReadXSLString fails to load throws before reaching
            // this point.
            if (string.IsNullOrEmpty(xslString) || string.IsNullOrEmpty(inputXML))
                return inputXML;

            // Only an XmlException raised while parsing or loading the stylesheet is caught here;
            // any other load error, such as an invalid XSLT instruction, propagates unchanged to
            // OnRun's caller.
            try
            {

                // load the XSL
                XmlReader xslReader = XmlReader.Create(new StringReader(xslString));

                // load and compile the stylesheet info from the XSL file
                _xslTransform.Load(xslReader);

            }
            catch (XmlException xmlException)
            {
                // The parser's message is logged here because the exception thrown next carries no
                // inner exception and only the default Exception message, so the XML details are
                // recorded nowhere else.
                WriteMessage(actionContext,
                    ActionMessageLevel.Error,
                    Resources.Msg_XSLTransformAction_FailedToLoadXSL,
                    DisplayName,
                    xmlException.Message);
                throw new Exception();
            }

            // prepare the reader to prevent DTD processing
            XmlReaderSettings settings = new XmlReaderSettings();
            // Ignore skips a DOCTYPE in the source document instead of failing on it, which is
            // what a reader created with default settings does.
            settings.DtdProcessing = DtdProcessing.Ignore;
            // Only the source document is read with these settings; the stylesheet reader above is
            // created with defaults.
            XmlReader reader = XmlReader.Create(new StringReader(inputXML), settings);
            // The transform writes into this builder through the StringWriter below, and it is
            // called with a null argument list, so any xsl:param in the stylesheet keeps its own
            // default value.
            StringBuilder strbuilder = new StringBuilder();

            // create a stream writer
            StringWriter writer = new StringWriter(strbuilder);

            // transform data
            _xslTransform.Transform(reader, null, writer);

            // Removes every XML declaration from the result, e.g. '<?xml version="1.0"
            // encoding="utf-16"?><XMLScript Version="1.0">' becomes '<XMLScript Version="1.0">'.
            // The pattern is non-greedy and '.' does not cross line breaks, so each match ends at
            // the first '?>' on the same line, and a matching text inside label data is removed as
            // well.
            Regex regex = new Regex(@"<\?xml.*?\?>");
            // OnRun still passes this string through Variables.Substitute before storing it, so
            // tokens the stylesheets emit are resolved after this point.
            return regex.Replace(strbuilder.ToString(), "");
        }

        #endregion

        #region Private Overrides Members

        /// <summary>
        /// Performs the XSL transform action.
        /// </summary>
        /// <param name="actionContext">An <see cref="ActionContext"/> representing the context that will run the action.</param>
        /// <param name="actionProperties">An <see cref="IntegrationAction"/> representing the implementation of the action being run.</param>
        /// <returns>An <see cref="ActionContext"/> object as a result of the base class action execution.</returns>
        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
        {
            // actionProperties is the instance whose settings drive the run; every setting and
            // helper below is read through it, while this instance only has its Output repointed.
            XslTransformAction action = actionProperties as XslTransformAction;

            // Throw if canceled.
            ThrowIfCanceled();

            // Clears the previous run's result first, so a run that throws later leaves an empty
            // Output rather than the last run's text.
            action.Output.Value = string.Empty;
            // Points this instance's Output at the same DataTarget, so the cleared value is
            // visible here before the transform starts.
            Output = action.Output;

            // Both are filled by the switch: the stylesheet text to compile and the Info message
            // written after a successful transform.
            string xslString = string.Empty;
            string successMessage = string.Empty;

            // read the String input value
            switch (action.TransformType)
            {
                // Reverse direction: reads Response/Command/Print from a print response and emits
                // text rather than a single document: a fixed topic segment, the printer from
                // PrintData/Summary/Printer, a second fixed segment ending in 'eventxml=', then an
                // event element whose STATUS and JOBID children hold the Print element's
                // JobLastStatus and JobName attributes. The '&amp;' in the segments is written
                // unescaped as '&', and the stylesheet itself omits the XML declaration.
                case XslTransformType.BTXML_To_IBMWebSphere:
                    xslString = _bTXMLToWebSphere;
                    successMessage = Resources.Msg_XSLTransformAction_BTXMLResponse_Succeeded;
                    break;
                // Reads a labels root whose _FORMAT, _JOBNAME, _DUPLICATES and _PRINTERNAME
                // attributes act as defaults; each label child becomes one Command/Print, and the
                // same attribute on the label overrides the default. JobName,
                // IdenticalCopiesOfLabel and Printer are written only when non-empty,
                // WaitForJobToComplete is false and XMLScript Version is 2.0. The format is
                // lowercased, A to Z only, and used as is: _FORMAT='Ship.BTW' gives Format
                // 'ship.btw'.
                case XslTransformType.IBMWebSphere_To_BTXML:
                    // Label data: each variable child is one column. The header line quotes each
                    // lowercased name attribute, joined by ','; the record line quotes each value
                    // with embedded quotes doubled, joined by ', '. Both lines sit in a CDATA
                    // section written with output escaping disabled, so variables Item='A"1' and
                    // Qty='5' give '"item","qty"' and then '"A""1", "5"'.
                    xslString = _webSphere2BTXML;
                    // The cdata-text template splits any ']]>' inside a value into
                    // ']]]]><![CDATA[>', closing and reopening the CDATA section so the value
                    // cannot end it early: 'x]]>y' is written as 'x]]]]><![CDATA[>y'.
                    // string-replace applies this to each piece between quotes, recursing once per
                    // quote found.
                    successMessage = Resources.Msg_XSLTransformAction_IBMWebSphere_Succeeded;
                    break;
                // Same mapping as the case above, plus WaitForJobToComplete true, a Timeout
                // attribute, and ReturnPrintData, ReturnSummary, ReturnLabelData and
                // ReturnChecksum all true. The stylesheet compares the literal text
                // '%PrintJobTimeOut%' with '' during the transform; that text is not empty, so
                // Timeout receives the token itself, which becomes a value only when OnRun passes
                // the result through Variables.Substitute.
                case XslTransformType.IBMWebSphere_To_BTXMLWithPrintStatus:
                    xslString = _webSphere2BTXMLPrintStatus;
                    successMessage = Resources.Msg_XSLTransformAction_IBMWebSpherePrintStatus_Succeeded;
                    break;
                // Same labels/label shape and override rule as the cases above, with the copy
                // count from _QUANTITY, XMLScript Version 1.0 and no wait or return attributes.
                // The lowercased format is matched against ten fixed names, each mapped to a file
                // name behind the %IntegrationFileFolder% token: 'Seeded Label Default For LPN'
                // becomes '%IntegrationFileFolder%LPN.btw', while any other name, such as
                // 'My.btw', is passed on lowercased as 'my.btw'.
                case XslTransformType.OracleWMS_To_BTXML:
                    xslString = _oracleWMSToBTXML;
                    successMessage = Resources.Msg_XSLTransformAction_OracleWMS_Succeeded;
                    break;
                // Reads Command/WriteTagData; each Item child is one print job, with no defaults
                // at an outer level. JobName and Format come from FieldList's jobName and format
                // attributes and appear only when present, the format kept as written; Printer
                // comes from the parent WriteTagData's readerID and the copy count from
                // FieldList's quantity. Each FieldList/Field is a column: header names go through
                // cdata-text without lowercasing and are joined by ', ', and values are quoted
                // with quotes doubled.
                case XslTransformType.SAP_To_BTXML:
                    xslString = _sapAIIToBTXML;
                    successMessage = Resources.Msg_XSLTransformAction_SAPAII_Succeeded;
                    break;
                // Custom type, and also any TransformType value without its own case. The XSL
                // property is read from file or inline text, legacy names are corrected and, when
                // XSL.SubstituteVariables is set, variables are substituted twice before
                // compiling; the built-in constants above are compiled exactly as written, with no
                // substitution before the transform.
                default:
                    // custom
                    xslString = action.ReadXSLString(actionContext);
                    successMessage = Resources.Msg_XSLTransformAction_Succeeded;
                    break;
            }

            // read the input XML doc from the specified source data and transform with the specified XSL
            string inputXML = action.Source.ToStringValue(actionContext.Variables, CancelToken);

            // The source has already been resolved against the action variables by ToStringValue,
            // with the cancel token passed in. The next step transforms it and substitutes
            // variables into the result, so an empty stylesheet or empty input still yields the
            // substituted input as output.
            WriteMessage(actionContext,
                ActionMessageLevel.Trace,
                Resources.Msg_XSLTransformAction_SourceXML,
                inputXML);

            // Substitute variables in the transformed result and store it as the output
            action.Output.Value = actionContext.Variables.Substitute(action.XSLTransform(xslString, inputXML, actionContext));

            // Store the output information in an action variable
            if ((string)action.Source.Value == VariableNames.GetVariableWithTags("Response"))
            {
                // Only a Source whose Value is exactly the tagged reference to Response writes
                // back to Response; any other source, including text that merely contains that
                // reference, writes to EventData. GetOutputVariableInfoList makes the same choice
                // when listing output variables.
                actionContext.Variables["Response"] = action.Output.Value;
            }
            else
            {
                actionContext.Variables["EventData"] = action.Output.Value;
            }

            // Runs after the branch above, so it can write the same variable again; with Source
            // set to Response and the default "EventData", both Response and EventData end up
            // holding the output.
            if (!(string.IsNullOrWhiteSpace(action.TransformOutputVariable)))
            {
                actionContext.Variables[action.TransformOutputVariable] = action.Output.Value;
                // The output is also exposed as a named property on the response result, which the
                // Response/EventData branch above never does.
                actionContext.Response.Result.Properties[action.TransformOutputVariable] = action.Output.Value;
            }

            WriteMessage(actionContext,
                ActionMessageLevel.Trace,
                Resources.Msg_XSLTransformAction_TransformedResult,
                actionContext.Variables["EventData"]);

            // notify completion
            WriteMessage(actionContext,
                ActionMessageLevel.Info,
                successMessage);

            // Repointed again after the transform; when action is this instance nothing changes,
            // otherwise this instance's Output stays on the action's DataTarget, which now holds
            // the new value.
            Output = action.Output;

            // The base run is called only after Output and all the variables are set, so it sees
            // the transformed result.
            return base.OnRun(actionContext, actionProperties);
        }

        /// <summary>
        /// Validats the XSLTransformAction instance.
        /// </summary>
        protected override void OnValidate()
        {
            // If the base check throws, Source and XSL are never examined.
            base.OnValidate();

            // validate the Source property
            try
            {
                // An ArgumentNullException from DataTarget.Validate is reported as an empty
                // source; any other exception is reported as an invalid source carrying the
                // original message.
                DataTarget.Validate(Source);
            }
            catch (ArgumentNullException)
            {
                // Thrown from inside a catch, so it leaves the method and is not caught by the
                // general catch that follows.
                throw new InvalidIntegrationActionException(
                    Resources.Msg_Action_SourceIsEmpty,
                    DisplayName);
            }
            catch (Exception ex)
            {
                throw new InvalidIntegrationActionException(
                    Resources.Msg_Action_SourceIsInvalid,
                    DisplayName,
                    ex.Message);
            }

            // if there is a problem with the XSL containing the inline XSLTransform, show an error
            if (TransformType == XslTransformType.Custom)
            {
                // Only the Custom type reads XSL at run time, so a built-in type passes validation
                // even when the XSL property is empty or invalid.
                try
                {
                    // Same mapping as for Source: ArgumentNullException means the embedded
                    // stylesheet is empty, any other exception means it is invalid.
                    DataTarget.Validate(XSL);
                }
                catch (ArgumentNullException)
                {
                    throw new InvalidIntegrationActionException(
                        Resources.Msg_XSLTransformAction_EmbeddedXSLIsEmpty,
                        DisplayName);
                }
                catch (Exception ex)
                {
                    throw new InvalidIntegrationActionException(
                        Resources.Msg_XSLTransformAction_XSLIsInvalid,
                        DisplayName,
                        ex.Message);
                }
            }
        }

        /// <summary>
        /// Performs the action defined when an exception occurs.
        /// </summary>
        /// <param name="exception">An <see cref="System.Exception"/> that occured during execution in the base class.</param>
        /// <param name="actionContext">An <see cref="ActionContext"/> that represents the context that will run the action.</param>
        protected override void OnRunException(Exception exception, ActionContext actionContext)
        {
            // Nothing is logged for an exception whose message is null or empty; any other
            // exception gets an Error entry naming this action and carrying its message.
            if (!string.IsNullOrEmpty(exception.Message))
                WriteMessage(actionContext,
                    ActionMessageLevel.Error,
                    Resources.Msg_XSLTransformAction_FailedReason,
                    DisplayName,
                    exception.Message);
        }

        /// <summary>
        /// Reports the variables a run can write, mirroring OnRun: Response or EventData depending
        /// on Source, plus TransformOutputVariable when set, sorted by name.
        /// </summary>
        public override List<VariableInfo> GetOutputVariableInfoList(bool unconditional)
        {
            // The base list is always requested with false, whatever value of unconditional this
            // method receives.
            List<VariableInfo> outputVariables = base.GetOutputVariableInfoList(false);
            try
            {
                // Same comparison as OnRun, so the listed variable matches the one a run will
                // write for the current Source.
                if ((string)Source.Value == VariableNames.GetVariableWithTags("Response"))
                {
                    outputVariables.Add(new VariableInfo("Response", typeof(string)));
                }
                else
                {
                    outputVariables.Add(new VariableInfo("EventData", typeof(string)));
                }
            }
            catch
            {
                // Reached when the choice cannot be made, for example when Source is null or its
                // Value is not a string; both candidates are listed because either one could be
                // written.
                outputVariables.Add(new VariableInfo("Response", typeof(string)));
                outputVariables.Add(new VariableInfo("EventData", typeof(string)));
            }
            // Duplicates are not removed: with the default "EventData" and a non-Response source,
            // EventData appears twice in the returned list.
            if (!(string.IsNullOrWhiteSpace(TransformOutputVariable)))
            {
                outputVariables.Add(new VariableInfo(TransformOutputVariable, typeof(string)));
            }
            // string.CompareTo is culture-sensitive, so the order follows the current culture
            // rather than ordinal character codes.
            outputVariables.Sort((VariableInfo info1, VariableInfo info2) => { return info1.VariableName.CompareTo(info2.VariableName); });
            return outputVariables;
        }
        #endregion
    }
}
