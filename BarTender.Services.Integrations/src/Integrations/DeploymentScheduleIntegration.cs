/*
 * Specializes the scheduled-event integration for deployments and adds GUIDs for the scheduled
 * deployment and the deployment file. Assigning DeploymentScheduleMethod also assigns the
 * inherited ScheduleMethod, so the general schedule follows the deployment choice every time the
 * property is set.
 */
using System;
using System.Xml.Serialization;
using BarTender.Services.Integrations.Properties;

namespace BarTender.Services.Integrations.Integrations
{
	[System.Serializable]
    [XmlRoot("DeploymentScheduleIntegration")]
	public class DeploymentScheduleIntegration : ScheduledEventIntegration
	{
		private DeploymentScheduleMethod _deploymentScheduleMethod;

        public DeploymentScheduleIntegration()
		{
            this.InitializeProperties_DeploymentScheduleIntegration();
		}

        public void InitializeProperties_DeploymentScheduleIntegration()
		{
            // Runs after the base constructor, replacing its empty DaysOfMonth array with one
            // entry for day 1.
            this.DaysOfMonth = new int[] { 1 };
            this.Name = BarTender.Services.Integrations.Properties.Resources.DefaultValue_DeploymentAction_Name;
            this.TypeName = MakeIntegrationTypeName(this.Name);
		}

        [XmlElement]
        public System.Guid ScheduledDeploymentGUID
        {
            get;
            set;
        }

        [XmlElement]
        public System.Guid DeploymentFileGUID
        {
            get;
            set;
        }

        [XmlElement]
        public DeploymentScheduleMethod DeploymentScheduleMethod
        {
            get
            {
                return this._deploymentScheduleMethod;
            }
            set
            {
                this._deploymentScheduleMethod = value;

                // For example, OnSpecifiedDayOfWeek gives Weekly and OnSpecifiedWeekDayOfMonth
                // gives MonthlyDayOfWeek. Any value not listed, including an undefined one, gives
                // Daily.
                switch (value)
                {
                    case DeploymentScheduleMethod.OnSpecifiedDate:
                        this.ScheduleMethod = ScheduleMethod.OneTime;
                        break;
                    case DeploymentScheduleMethod.OnSpecifiedDayOfWeek:
                        this.ScheduleMethod = ScheduleMethod.Weekly;
                        break;
                    case DeploymentScheduleMethod.OnSpecifiedDayOfMonth:
                        this.ScheduleMethod = ScheduleMethod.Monthly;
                        break;
                    case DeploymentScheduleMethod.OnSpecifiedWeekDayOfMonth:
                        this.ScheduleMethod = ScheduleMethod.MonthlyDayOfWeek;
                        break;
                    default:
                        this.ScheduleMethod = ScheduleMethod.Daily;
                        break;
                }
            }
        }
	}
}
