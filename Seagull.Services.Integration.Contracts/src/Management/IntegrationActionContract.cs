using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// Represents an integration action object containing the following:
    /// <list type="bullet">
    /// <item><description><see cref="GUID"/></description></item>
    /// <item><description><see cref="Name"/></description></item>
    /// <item><description><see cref="Description"/></description></item>
    /// <item><description><see cref="ErrorCountSinceStart"/></description></item>
    /// <item><description><see cref="PerformanceCounterPathNames"/></description></item>
    /// <item><description><see cref="IsActionGroup"/></description></item>
    /// </list>
    /// </summary>
    [DataContract()]
    public class IntegrationActionContract
    {
        /// <summary>
        /// Initializes a new instance of the IntegrationActionContract class that is empty and has default values.
        /// </summary>
        public IntegrationActionContract()
        {
            // Starts with an empty list so callers can add counter names without a null check. A
            // sender that omits the member can still leave it null after deserialization.
            this.PerformanceCounterPathNames = new List<string>();
        }

        /// <summary>
        /// Gets or sets the GUID of the action object.
        /// </summary>        
        [DataMember()]
        public Guid GUID { get; set; }
        

        /// <summary>
        /// Gets or sets the name of the action object.
        /// </summary>
        [DataMember()]
        public string Name { get; set; }


        /// <summary>
        /// Gets or sets the action description.
        /// </summary>
        [DataMember()]
        public string Description { get; set; }


        /// <summary>
        /// Gets or sets the error count since the service source was started.
        /// </summary>
        [DataMember()]
        public Int32 ErrorCountSinceStart { get; set; }


        /// <summary>
        /// Gets or sets the collection of performance counter names that are associated with this action.
        /// </summary>
        [DataMember()]
        public List<string> PerformanceCounterPathNames { get; set; }


        /// <summary>
        /// Gets or sets the name of the type that is used in the integration by the Integration Designer.
        /// </summary>
        [DataMember()]
        public string TypeName { get; set; }
        

        /// <summary>
        /// Gets or sets whether action is an action group. If the action is an action group, then the <see cref="ActionCollection"/> object 
        /// will contain more actions that have a <i>ParentGUID</i> that matches the action GUID.
        /// </summary>
        [DataMember()]
        public bool IsActionGroup { get; set; }

        /// <summary>
        /// Gets or sets whether the action is enabled.
        /// </summary>
        [DataMember()]
        public bool IsEnabled { get; set; }
    }
}
