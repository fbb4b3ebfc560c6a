#region Using Directives

using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Data.SQLite;
using System.Text;

#endregion

namespace Seagull.Services.Deployment.Server.Data
{
	/// <summary>
	/// Deployment Database Context
	/// </summary>
	public class DeploymentDbContext : DbContext
	{
		private static readonly DeploymentDbConfigurationSingleton _dbConfiguration = DeploymentDbConfigurationSingleton.Instance;

		public DeploymentDbContext()
			: this(_dbConfiguration.ConnectionString)
		{
		}

		/// <summary>
		/// A SQLite file (SQL Server Compact can't be had here); the provider is the one the host's
		/// Entity Framework configuration registers.
		/// </summary>
		public DeploymentDbContext(String connectionString)
			: base(new SQLiteConnection(connectionString), true)
		{
		}

		/// <summary>
		/// Called when the database model is being created.
		/// </summary>
		/// <param name="modelBuilder">The <see cref="T:System.Data.Entity.DbModelBuilder"/> that is used to build the database model.</param>
		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			// SetInitializer is static and applies to the whole context type; it is set here
			// because OnModelCreating runs before the database is first initialized.
			Database.SetInitializer(new DeploymentDbInitializer());

			base.OnModelCreating(modelBuilder);
		}

		/// <summary>
		/// Saves the changes.
		/// </summary>
		/// <returns></returns>
		/// <exception cref="DbEntityValidationException"></exception>
		public override int SaveChanges()
		{
			try
			{
				return base.SaveChanges();

			} catch (DbEntityValidationException e)
			{
				var outputLines = new StringBuilder();
				foreach (var eve in e.EntityValidationErrors)
				{
					foreach (var ve in eve.ValidationErrors)
					{
						outputLines.AppendFormat(" - {0} : {1}", ve.PropertyName, ve.ErrorMessage);
						outputLines.AppendLine();
					}
				}

				// Rethrows with every property error flattened into the message, one " - Property
				// : Error" line each, so logs show which fields failed; the original exception
				// stays as the inner exception.
				throw new DbEntityValidationException(outputLines.ToString(), e);
			}
		}

		/// <summary>
		/// Gets or sets the deployments.
		/// </summary>
		/// <value>The deployments.</value>
		public DbSet<DeploymentEntity> Deployments { get; set; }

		/// <summary>Gets or sets the scheduled deployments.</summary>
		/// <value>The scheduled deployments.</value>
		public DbSet<ScheduledDeploymentEntity> ScheduledDeployments { get; set; }
	}
}
