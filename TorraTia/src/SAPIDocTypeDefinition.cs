/*
 * Holds the settings of one document type definition: key name, type, parser file, default and
 * current document files, and release version.
 */
using System;

namespace TorraTia
{
    public class SAPIDocTypeDefinition
    {
        public string Name { get; set; }

        public string IDocType { get; set; }

        public string ParserFile { get; set; }

        public string DefaultIDocFile { get; set; }

        public string IDocFile { get; set; }

        public String ReleaseVersion { get; set; }
                
        public SAPIDocTypeDefinition()
        {
            
        }

        public SAPIDocTypeDefinition(string keyName, string typeName, string parserFile, string defaultIDocFile, string version)
        {
            Name = keyName;
            IDocType = typeName;
            ParserFile = parserFile;
            DefaultIDocFile = defaultIDocFile;
            // The current file starts equal to the default, so the two differ only after IDocFile
            // is reassigned.
            IDocFile = DefaultIDocFile;
            ReleaseVersion = version;
        }

        public override string ToString()
        {
            // Falls back to the type's default text when Name is null or empty.
            if (!String.IsNullOrEmpty(this.Name))
                return this.Name;
            return base.ToString();
        }
    }
}
