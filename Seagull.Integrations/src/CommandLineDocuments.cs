using System.Collections.Generic;

namespace Seagull.Integrations
{
    /// <summary>
    /// CommandLineDocuments
    /// </summary>
    public class CommandLineDocuments
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CommandLineDocuments()
        {
            // The list starts empty, not null. ActiveDocument is left null.
            this.Documents = new List<string>();
            this.CloseAllDocuments = false;
            this.ForceSaveWithoutPrompt = false;    
        }

        /// <summary>
        /// Documents property
        /// </summary>
        public List<string> Documents
        {
            get;
            set;
        }

        /// <summary>
        /// ActiveDocument property
        /// </summary>
        public string ActiveDocument
        {
            get;
            set;
        }

        /// <summary>
        /// CloseAllDocuments property
        /// </summary>
        public bool CloseAllDocuments
        {
            get;
            set;
        }

        /// <summary>
        /// ForceSaveWithoutPrompt property
        /// </summary>
        public bool ForceSaveWithoutPrompt
        {
            get;
            set;
        }
    }
}
