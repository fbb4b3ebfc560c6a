using System;
using System.Collections.Specialized;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Microsoft.Win32;

namespace Seagull.Drawing.Imaging.Internal
{
    /// <summary>
    /// Parses a BarTender XmlScript file.
    /// </summary>
    class XmlScriptParser
    {
        private StringCollection _labelFormatFileList;
        private bool _hasThumbnailImageTag;
        private StringCollection _thumbnailImagesBase64;

        /// <summary>
        /// Gets the label format file list.
        /// </summary>
        /// <value>The label format file list.</value>
        public StringCollection LabelFormatFileList
        {
            get
            {
                return _labelFormatFileList;
            }
            private set
            {
                _labelFormatFileList = value;
            }
        }

        public StringCollection ThumbnailImagesBase64
        {
            get
            {
                return _thumbnailImagesBase64;
            }
            private set
            {
                _thumbnailImagesBase64 = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [has thumbnail image tag].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [has thumbnail image tag]; otherwise, <c>false</c>.
        /// </value>
        public bool HasThumbnailImageTag
        {
            get
            {
                return _hasThumbnailImageTag;
            }
            private set
            {
                _hasThumbnailImageTag = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlScriptParser"/> class.
        /// </summary>
        /// <param name="xmlScriptFilename">The BarTender XmlScript filename.</param>
        public XmlScriptParser(string xmlScriptFilename)
        {
            LabelFormatFileList = new StringCollection();
            ThumbnailImagesBase64 = new StringCollection();
            ExtractXmlValuesFromScript(xmlScriptFilename);
        }

        /// <summary>
        /// Adds the full path.
        /// </summary>
        /// <param name="labelFormatFilename">The label format filename.</param>
        /// <param name="xmlScriptFilename">The BarTender XmlScript filename.</param>
        private string AddFullPath(string labelFormatFilename, string xmlScriptFilename)
        {
            string fullPathLabelFormatFile = String.Empty;
            try
            {
                if (!String.IsNullOrEmpty(labelFormatFilename))
                {
                    labelFormatFilename = labelFormatFilename.Trim();
                    var useCachedLabelFormatFile = (labelFormatFilename.StartsWith("lib://"));
                    var pathIsRooted = Path.IsPathRooted(labelFormatFilename);
                    if (!useCachedLabelFormatFile && !pathIsRooted)
                    {
                        // A script path with no directory part gives a null directory and
                        // Path.Combine throws, which the catch turns into an empty result.
                        string scriptDir = Path.GetDirectoryName(xmlScriptFilename);
                        fullPathLabelFormatFile = Path.Combine(scriptDir, labelFormatFilename);
                        if (!File.Exists(fullPathLabelFormatFile))
                        {
                            // The value is read from the current user's key.
                            string defaultRegistryLocation = GetRegistryValue(Registry.CurrentUser, @"Software\Seagull Scientific\BarTender\Administrative", "Default Format Directory");
                            //fallback to look into the general format directory instead
                            if (!Directory.Exists(defaultRegistryLocation))
                            {
                                defaultRegistryLocation = GetRegistryValue(Registry.LocalMachine, @"SOFTWARE\Seagull Scientific\BarTender\General", "Format Install Directory");
                            }
                            // Path.Combine throws on null, so a missing value becomes empty and
                            // the relative name is then tried as it stands.
                            if (defaultRegistryLocation == null)
                            {
                                defaultRegistryLocation = String.Empty;
                            }
                            fullPathLabelFormatFile = Path.Combine(defaultRegistryLocation, labelFormatFilename);
                            if (!File.Exists(fullPathLabelFormatFile))
                            {
                                fullPathLabelFormatFile = String.Empty;
                            }
                        }
                    }
                    else
                    {
                        fullPathLabelFormatFile = labelFormatFilename;
                    }
                }
            }
            catch 
            {
                fullPathLabelFormatFile = String.Empty;
            }
            return fullPathLabelFormatFile;
        }

        /// <summary>
        /// Extracts the XML values from script.
        /// </summary>
        /// <param name="xmlScriptFilename">The BarTender XmlScript filename.</param>
        private void ExtractXmlValuesFromScript(string xmlScriptFilename)
        {
            try
            {
                // XmlResolver is null so external DTDs and entities are never fetched while the
                // DTD is still parsed.
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null };
                XPathDocument xpathDoc;
                using (var reader = XmlReader.Create(xmlScriptFilename, readerSettings))
                {
                    xpathDoc = new XPathDocument(reader);
                }
                XPathNavigator navigator = xpathDoc.CreateNavigator();
                // Every Format element anywhere in the document is taken in document order, and
                // that order decides which labels are drawn and how they are stacked.
                XPathExpression formatExpression = navigator.Compile("//Format");
                XPathNodeIterator iterator = navigator.Select(formatExpression);
                foreach (XPathNavigator node in iterator)
                {
                    string fileToAdd = AddFullPath(node.Value, xmlScriptFilename);
                    if (!String.IsNullOrEmpty(fileToAdd))
                    {
                        LabelFormatFileList.Add(fileToAdd);
                    }
                }
                //Get the embedded thumbnail image if one was saved with the XmlScript file.  Previous labels saved
                //without a thumbnail image will have an empty src="" attribute.  If we encounter an empty thumbnail
                //tag then re-generate the thumbnail using the label format files.  This is necessary for upgrade
                //where labels with empty thumbnails must have embedded thumbnail added.
                formatExpression = navigator.Compile("//Thumbnail");
                iterator = navigator.Select(formatExpression);
                foreach (XPathNavigator node in iterator)
                {
                    var thumbnailImageString = node.GetAttribute("src", String.Empty);
                    // Only the data-URI prefix is removed; any other src text is left for the
                    // Base64 decoder to reject.
                    ThumbnailImagesBase64.Add(thumbnailImageString.Replace("data:image/png;base64,",""));
                    // Set when any Thumbnail element exists, even one with an empty src; the
                    // caller then decodes an empty string and ends up with a null image.
                    HasThumbnailImageTag = true;
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Gets the registry value.
        /// </summary>
        /// <param name="baseRegKey">The base registry key.</param>
        /// <param name="keyFolder">The key folder.</param>
        /// <param name="keyName">Name of the key.</param>
        private string GetRegistryValue(RegistryKey baseRegKey, string keyFolder, string keyName)
        {
            using (var subKey = baseRegKey.OpenSubKey(keyFolder))
            {
                if (subKey == null)
                {
                    return null;
                }
                try
                {
                    // The value name is upper-cased before lookup; registry names are
                    // case-insensitive. A value that is not a string throws and returns null.
                    return (string)subKey.GetValue(keyName.ToUpperInvariant());
                }
                catch
                {
                    return null;
                }
            }
        }
    }
}
