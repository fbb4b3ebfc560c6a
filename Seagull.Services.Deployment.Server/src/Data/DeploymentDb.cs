#region Using Directives

using System.IO;

#endregion

namespace Seagull.Services.Deployment.Server.Data
{
	/// <summary>
	/// A DeploymentDb. Has two deployment Tables
	/// </summary>
	public class DeploymentDb
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DeploymentDb"/> class.
		/// </summary>
		public DeploymentDb()
		{
			this._deployments = new DeploymentTable();
			this._scheduledDeployments = new ScheduledDeploymentTable();
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets the deployments.
		/// </summary>
		/// <value>The deployments.</value>
		public DeploymentTable Deployments
		{
			get
			{
				return this._deployments;
			}
		}

		/// <summary>
		/// Gets the scheduled deployments.
		/// </summary>
		/// <value>The scheduled deployments.</value>
		public ScheduledDeploymentTable ScheduledDeployments
		{
			get
			{
				return this._scheduledDeployments;
			}
		}

		#endregion

		#region Methods

		public void DeleteDatabase()
		{
			try
			{
				// Deletes only the file; a file held open by a live connection makes Delete throw,
				// and the empty catch hides that failure.
				if ( File.Exists(DeploymentDbConfigurationSingleton.Instance.DatabaseFilePath ) )
				{
					File.Delete(DeploymentDbConfigurationSingleton.Instance.DatabaseFilePath );
				}
			} catch
			{
			}
		}

		#endregion

		#region Private Members

		private DeploymentTable _deployments;
		private ScheduledDeploymentTable _scheduledDeployments;

		#endregion
	}
}
