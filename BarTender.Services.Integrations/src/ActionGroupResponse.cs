namespace BarTender.Services.Integrations
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Encapsulates the results of running an action group.
    /// </summary>
    [Serializable]
    [XmlRoot("ActionGroupResponse")]
    public class ActionGroupResponse : ActionResponse
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public ActionGroupResponse()
        {
            // The list starts empty rather than null so that callers can add to it directly.
            ActionResponses = new List<ActionResponse>();
            // One iteration is the count for a group that does not loop, and it matches
            // DefaultValue(1) so it is left out of the XML.
            LoopIterationsCompleted = 1;
        }

        #endregion Constructors

        /// <summary>
        /// Gets and sets a value that is true if the group has been executed in parallel
        /// </summary>
        [XmlAttribute]
        public ActionGroupRunMethod RunMethod { get; set; }

        /// <summary>
        /// Gets and sets the number of loop iterations completed by the action group. If the run method is not enabled this
        /// value will be 1.
        /// </summary>
        [XmlAttribute, System.ComponentModel.DefaultValue(1)]
        public int LoopIterationsCompleted { get; set; }

        /// <summary>
        /// Gets and sets the collection of ActionResponses for the group's IntegrationActions
        /// </summary>
        [XmlArray("ActionResponses")]
        [XmlArrayItem("ActionResponse", typeof(ActionResponse))]
        [XmlArrayItem("ActionGroupResponse", typeof(ActionGroupResponse))]
        public List<ActionResponse> ActionResponses { get; set; }

        /// <summary>
        /// Goes through each ActionResponse recursively in this ActionGroupResponse and performs the 
        /// specified operation.
        /// </summary>
        /// <param name="doOperation">An operation that takes an ActionResponse as a parameter.</param>
        public void ForEachActionResponseRecursively(Action<ActionResponse> doOperation)
        {
            // A null operation is a no-op rather than an error.
            if (doOperation == null)
            {
                return;
            }

            // The group visits itself first, so the order is pre-order: the parent comes before
            // its children.
            doOperation(this);

            // A null list can come from deserialization or from assignment; in that case only the
            // group itself is visited.
            if (ActionResponses == null)
            {
                return;
            }

            foreach (ActionResponse actionResponse in ActionResponses)
            {
                ActionGroupResponse actionGroup = actionResponse as ActionGroupResponse;
                // A nested group recurses, which visits the group itself and then its children, so
                // it is not visited twice.
                if (actionGroup != null)
                {
                    actionGroup.ForEachActionResponseRecursively(doOperation);
                    continue;
                }

                // Leaf responses are visited in list order. A null entry in the list is passed to
                // doOperation as it is.
                doOperation(actionResponse);
            }
        }
    }
}
