using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using Seagull.Framework.Utility.Diagnostics;
using Seagull.Framework.Utility.Diagnostics.LogMessages;

namespace Seagull.Integrations
{
    [Serializable()]
    [XmlRoot("ActionGroupResponse")]
    public class ActionGroupResponse : ActionResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActionGroupResponse" /> class.
        /// </summary>
        public ActionGroupResponse()
            : base()
        {
            ActionResponses = new List<ActionResponse>();
            LoopIterationsCompleted = 1;
        }

        /// <summary>
        /// Gets or sets the method the group was run in.
        /// </summary>
        /// <value>The method.</value>
        [XmlAttribute]
        public ActionGroupRunMethod RunMethod { get; set; }

        /// <summary>
        /// Gets or sets the number of iterations complete if the group loops over all sub actions
        /// </summary>
        [XmlAttribute]
        [DefaultValue(1)]
        public int LoopIterationsCompleted { get; set; }

        /// <summary>
        /// Gets or sets the action responses.
        /// </summary>
        /// <value>
        /// The action responses.
        /// </value>
        [XmlArray("ActionResponses")]
        [XmlArrayItem(Type = typeof(ActionGroupResponse), ElementName = "ActionGroupResponse")]
        [XmlArrayItem(Type = typeof(ActionResponse), ElementName = "ActionResponse")]
        public List<ActionResponse> ActionResponses { get; set; }

        /// <summary>
        /// Iterates the ActionResponses collection recursively and conducts
        /// the supplied operation on each non-group response.
        /// </summary>
        /// <param name="doOperation">The operation to perform on each ActionResponse.</param>
        public void ForEachActionResponseRecursively(Action<ActionResponse> doOperation)
        {
            if (doOperation != null)
            {
                // Perform this operation on this action group
                doOperation(this);
                
                // Check we have valid responses.
                if (ActionResponses == null)
                {
                    return;
                }

                // Iterate the action responses.  If it's a group recurse

                foreach (var actionResponse in ActionResponses)
                {
                    // Go recursive and spin up a new Enumeration, if it's a group response

                    if (actionResponse is ActionGroupResponse)
                    {
                        (actionResponse as ActionGroupResponse).ForEachActionResponseRecursively(doOperation);
                    }
                    else
                    {
                        // Normal behaviour.

                        doOperation(actionResponse);
                    }
                }
            }
        }
    }
}
