using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Seagull.Services.Deployment.Contracts;

namespace Seagull.Services.Deployment.Server.Data
{
    /// <summary>
    /// Database representation of the deployments table
    /// </summary>
    public class DeploymentTable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DeploymentTable()
        {
        }

        #region Deployments Table

        /// <summary>
        /// Create a new deployment database entry
        /// </summary>
        /// <param name="deploymentGuid">Id of this new deployment entry</param>
        /// <param name="name">Deployment name</param>
        /// <param name="description">Deployment description</param>
        /// <param name="sourcePath">Integration package path</param>
        /// <param name="server">Server, if local installation, use the format "localhost/inprocess"</param>
        /// <param name="serviceInstanceName">Service instance - if null, do not deploy as a service</param>
        /// <param name="port">Service port number</param>
        /// <param name="isTest">If the instance will be deployed as a service, if it has to start that it to a test or regular Web Api</param>
        /// <param name="status">Deployment status</param>
        /// <param name="deploymentTimestamp">Timestamp for the deploynment task</param>
        /// <param name="messages">Deployment information (or/and error) message</param>
        /// <param name="retryDeployment"> Should the deployment retry in case of failure</param>
        /// <param name="retryWhenServiceStarts"> Should the deployment resume if the service is not available at deployment time</param>
        /// <param name="deploymentRetries"> Number of retries if deployment retry is set to true</param>
        /// <param name="timeBetweenRetries"> Time between retries if deployment retry is set to true</param>
        /// <param name="deploymentPlanName"> Deployment plan name where the deployment was part of a plan </param>
        /// <param name="Overwrite">Whether or not to automatically overwrite the Sopdd, last data load and integration point definition if they already exist.</param>
        public Guid AddDeployment(Guid deploymentGuid, string name, string description, string sourcePath, string server, string serviceInstanceName, int port, bool isTest, IntegrationDeploymentStatus status, DateTime deploymentTimestamp, List<string> messages, 
            bool retryDeployment, bool retryWhenServiceStarts, int deploymentRetries, int timeBetweenRetries, string deploymentPlanName, bool Overwrite)
        {
            // A fresh context is opened and disposed per call, so returned entities are detached
            // from any context.
            using (DeploymentDbContext dbContext = new DeploymentDbContext())
            {
                //First ensure database is created if not yet created
                dbContext.Database.CreateIfNotExists();

                // The caller supplies the key; adding a GUID that already exists makes SaveChanges
                // fail rather than update the existing row.
                DeploymentEntity deploymentEntry = new DeploymentEntity();
                deploymentEntry.GUID = deploymentGuid;
                deploymentEntry.Name = name;
                deploymentEntry.Description = description;
                deploymentEntry.SourcePath = sourcePath;
                deploymentEntry.TargetServer = server;
                deploymentEntry.ServiceInstanceName = serviceInstanceName;
                deploymentEntry.Port = port;
                deploymentEntry.IsTest = isTest;
                // Status is stored as the enum's integer value, so renumbering
                // IntegrationDeploymentStatus changes the meaning of stored rows.
                deploymentEntry.Status = (int) status;
                deploymentEntry.DeploymentTimestamp = deploymentTimestamp;

                // Messages are flattened into one space-separated string; an empty list gives an
                // empty message, and the separate entries cannot be recovered.
                deploymentEntry.Message = String.Join(" ", messages);

                deploymentEntry.RetryDeployment = retryDeployment;
                deploymentEntry.RetryWhenServiceStarts = retryWhenServiceStarts;
                deploymentEntry.DeploymentRetries = deploymentRetries;
                deploymentEntry.TimeBetweenRetries = timeBetweenRetries;
                deploymentEntry.DeploymentPlanName = deploymentPlanName;
                deploymentEntry.Overwrite = Overwrite;

                dbContext.Deployments.Add(deploymentEntry);
                dbContext.SaveChanges();

                // Returns the same GUID the caller passed in, echoed back once the row is saved.
                return deploymentEntry.GUID;
            }
        }

        /// <summary>
        /// Get all deployments
        /// </summary>
        /// <returns>List of DeploymentEntity</returns>
        public List<DeploymentEntity> GetAllDeployments()
        {
            using (DeploymentDbContext dbContext = new DeploymentDbContext())
            {
                //First ensure database is created if not yet created
                dbContext.Database.CreateIfNotExists();
                // Loads every row into memory; results are materialized before the context is
                // disposed.
                return dbContext.Deployments.ToList();
            }
        }

        /// <summary>
        /// Remove all deployments
        /// </summary>
        public void RemoveAllDeployments()
        {
            using (DeploymentDbContext dbContext = new DeploymentDbContext())
            {
                //First ensure database is created if not yet created
                dbContext.Database.CreateIfNotExists();
                // Raw SQL deletes every row in one statement without loading entities, and needs
                // no SaveChanges; it relies on the table being named Deployments.
                dbContext.Database.ExecuteSqlCommand("Delete Deployments");
            }
        }

        /// <summary>
        /// Get a specific deployment
        /// </summary>
        /// <param name="deploymentGuid">Deployment Guid</param>
        /// <returns>Deployment</returns>
        public DeploymentEntity GetDeployment(Guid deploymentGuid)
        {
            using (DeploymentDbContext dbContext = new DeploymentDbContext())
            {
                //First ensure database is created if not yet created
                dbContext.Database.CreateIfNotExists();
                // Returns null when no row has this GUID.
                return dbContext.Deployments.FirstOrDefault(x => x.GUID == deploymentGuid);
            }
        }

        /// <summary>
        /// Remove specific deployment
        /// </summary>
        /// <param name="deploymentGuid">Deployment Guid</param>
        public void RemoveDeployment(Guid deploymentGuid)
        {
            using (DeploymentDbContext dbContext = new DeploymentDbContext())
            {
                //First ensure database is created if not yet created
                dbContext.Database.CreateIfNotExists();

                // Removing an unknown GUID does nothing and raises no error.
                var deploymentEntry = dbContext.Deployments.FirstOrDefault(x => x.GUID == deploymentGuid);
                if (deploymentEntry != null)
                {
                    dbContext.Deployments.Remove(deploymentEntry);
                    dbContext.SaveChanges();
                }
            }
        }
        #endregion
    }
}
