using System;
using System.Collections.Generic;

namespace TorraTia
{
    /// <summary>
    /// A query prompt of the host document: its name in filters, its name as the host shows it, its default and
    /// the value entered for a run. A prompt the host renamed keeps its former name in OldName.
    /// </summary>
    public class QueryPromptInfo
    {
        public string Name { get; set; }

        public string BtName { get; set; }

        public string DefaultValue { get; set; }

        public string EnteredValue { get; set; }

        public string OldName { get; set; }

        public bool IsRenamed
        {
            get { return !string.IsNullOrEmpty(OldName) && OldName != Name; }
        }
    }

    /// <summary>
    /// A request to the host to edit its query prompts: the prompt to open (or a new one), and, once Handled, the
    /// host's full list of prompts.
    /// </summary>
    public class QueryPromptEventArgs : EventArgs
    {
        public QueryPromptEventArgs()
        {
            PromptUpdates = new List<QueryPromptInfo>();
        }

        public bool NewPrompt { get; set; }

        public string SelectedPromptName { get; set; }

        public bool Handled { get; set; }

        public List<QueryPromptInfo> PromptUpdates { get; set; }
    }
}
