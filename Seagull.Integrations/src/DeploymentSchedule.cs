using System;
using System.Xml.Serialization;

namespace Seagull.Integrations
{
    /// <summary>
    /// Represents the Schedule configurations of the integration.
    /// </summary>
    [Serializable]
    [XmlRoot("DeploymentSchedule")]
    public class DeploymentSchedule
    {
        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        public DeploymentSchedule()
        {
            // Schedule is always created, even for immediate deployment, so it is never null on a
            // new instance.
            DeploymentScheduleMethod = DeploymentScheduleMethod.Immediately;
            Schedule = new Schedule();
        }

        /// <summary>
        /// Gets or sets a method of scheduling.
        /// </summary>
        [XmlElement]
        public DeploymentScheduleMethod DeploymentScheduleMethod { get; set; }

        /// <summary>
        /// Gets schedule
        /// </summary>
        [XmlElement]
        public Schedule Schedule { get; set; }
    }
}
