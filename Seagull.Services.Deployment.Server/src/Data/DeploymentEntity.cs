/*
 * Maps one row of the Deployments table through Entity Framework data annotations, describing a
 * single deployment: where its source lives, which server, service instance and port it targets,
 * its status and message, and how failed attempts are retried.
 */
#region Using Directives

using System;

using Seagull.Integrations;
using Seagull.Services.Deployment.Contracts;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

#endregion

namespace Seagull.Services.Deployment.Server.Data
{
	/// <summary>
	/// Deployment entity table in the database.
	/// </summary>
	[Table("Deployments")]
	public class DeploymentEntity
	{
		/// <summary>
		/// The GUID is the primary key, so each deployment row needs a distinct GUID.
		/// </summary>
		[Key]
		public Guid GUID { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string SourcePath { get; set; }
		public string TargetServer { get; set; }
		public string ServiceInstanceName { get; set; }
		public int Port { get; set; }
		public bool IsTest { get; set; }
		public int Status { get; set; }
		public DateTime DeploymentTimestamp { get; set; }
		public string Message { get; set; }
		public bool RetryDeployment { get; set; }
		public bool RetryWhenServiceStarts { get; set; }
		public int DeploymentRetries { get; set; }
		public int TimeBetweenRetries { get; set; }
	   public string DeploymentPlanName { get; set; }
	   public bool Overwrite { get; set; }
	}
}
