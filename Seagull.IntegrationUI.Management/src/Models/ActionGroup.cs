namespace Seagull.IntegrationUI.Management.Models
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Action group class.
    /// </summary>
    public class ActionGroup : IntegrationAction, IEnumerable<IntegrationAction>
    {
        #region Properties

        /// <summary>
        /// Gets or sets the actions.
        /// </summary>
        /// <value>
        /// The actions.
        /// </value>
        public IntegrationActionCollection Actions { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns an enumerator that iterates through the actions.
        /// </summary>
        /// <returns>The actions enumerator.</returns>
        public IEnumerator<IntegrationAction> GetEnumerator()
        {
            // Actions must be set before enumeration, or this throws a NullReferenceException.
            return this.Actions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator returns the generic one, so both walk the same sequence.
            return this.GetEnumerator();
        }

        #endregion
    }
}
