/*
 * A list of integration actions that adds lookup by name: the string indexer scans the list in
 * order and returns the first action whose Name matches, or null when none does.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Seagull.Integrations
{
    /// <summary>
    /// ActionCollection
    /// </summary>
    public class ActionCollection : List<IntegrationAction>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ActionCollection()
            : base()
        {
        }

        /// <summary>
        /// this
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public IntegrationAction this[string name]
        {
            get
            {
                foreach (IntegrationAction action in this)
                {
                    // The == comparison is ordinal and case-sensitive, so when names repeat, the
                    // earliest action in the list wins.
                    if (action.Name == name)
                    {
                        return action;
                    }
                }

                return null;
            }
        }
    }
}
