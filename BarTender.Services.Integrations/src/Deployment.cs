namespace BarTender.Services.Integrations
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Text;
    using System.Xml.Serialization;

    using Seagull.Framework;
    using Seagull.Framework.Extensions;
    using Seagull.Framework.Serialization;
    using Seagull.Framework.Services;
    using Seagull.Framework.Utility;

    #region ToBeGonified

    /// <summary>
    /// RetrySettings to support deployment resilience. 
    /// </summary>
    [Serializable]
    [XmlRoot("DeploymentRetrySettings")]
    public class DeploymentRetrySettings
    {
        #region Constructors

        /// <summary>
        /// Constructor -- used to instantiate and deserialize typenamed DeploymentRetrySettings. 
        /// </summary>
        public DeploymentRetrySettings()
        {
            // The defaults allow 3 retries spaced 30 apart; no unit for TimeBetweenRetries is
            // stated here.
            RetryDeployment = true;
            RetryWhenServiceStarts = true;
            DeploymentRetries = 3;
            TimeBetweenRetries = 30;
        }

        /// <summary>
        /// Constructor that takes four parameters.
        /// </summary>
        public DeploymentRetrySettings(bool retryDeployment, bool retryWhenServiceStarts, int deploymentRetries, int timeBetweenRetries)
        {
            // The values are stored without validation, so zero or negative retry counts and
            // intervals are accepted as they are.
            RetryDeployment = retryDeployment;
            RetryWhenServiceStarts = retryWhenServiceStarts;
            DeploymentRetries = deploymentRetries;
            TimeBetweenRetries = timeBetweenRetries;
        }
        
        #endregion Constructors

        /// <summary>
        /// Gets and sets RetryDeployment, This indicates whether deployment retry should be attempted.
        /// </summary>
        [XmlElement]
        public bool RetryDeployment { get; set; }

        /// <summary>
        /// Gets and sets retryWhenServiceStarts, This indicates whether deployment retry should be 
        /// attempted when or if the service starts.
        /// </summary>
        [XmlElement]
        public bool RetryWhenServiceStarts { get; set; }

        /// <summary>
        /// Gets and sets DeploymentRetries, This indicates the number of retries that should be attempted.
        /// </summary>
        [XmlElement]
        public int DeploymentRetries { get; set; }

        /// <summary>
        /// Gets and sets TimeBetweenRetries, This indicates the amount of time should elapse between 
        /// retries.
        /// </summary>
        [XmlElement]
        public int TimeBetweenRetries { get; set; }

        /// <summary>
        /// Returns a deep copy of this instance.
        /// </summary>
        public DeploymentRetrySettings Clone()
        {
            // Every field is a value type, so a memberwise copy is already a full deep copy.
            var obj = new DeploymentRetrySettings
            {
                RetryDeployment = this.RetryDeployment,
                RetryWhenServiceStarts = this.RetryWhenServiceStarts,
                DeploymentRetries = this.DeploymentRetries,
                TimeBetweenRetries = this.TimeBetweenRetries,
            };

            return obj;
        }
    }

    /// <summary>
    /// This is the base record for a deployment. Port and instance name come from app.config with
    /// built-in fallbacks, and GUID stays Guid.Empty until it is assigned.
    /// </summary>
    public class Deployment
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public Deployment()
        {
            // If the key is absent from app.config, ServiceConstants.DefaultServicePort is used.
            Port = AppConfigExtensions.Get<int>("ServiceSettings.DefaultPort",ServiceConstants.DefaultServicePort);
            ServiceInstanceName = AppConfigExtensions.Get<string>("ServiceSettings.DefaultInstanceName", "Service");
            IsTest = false;
            DeploymentSchedule = new DeploymentSchedule();
            Messages = new List<string>();
            // Clone in the subclasses calls DeploymentRetrySettings.Clone(), so this property must
            // not be null when a clone is made.
            DeploymentRetrySettings = new DeploymentRetrySettings();
            DeploymentPlanName = string.Empty;
            Overwrite = false;
        }
        #endregion Constructors

        /// <summary>
        /// Gets and sets the unique identifier of the deployment.
        /// </summary>
        public Guid GUID { get; set; }

        /// <summary>
        /// Gets and sets the name of the deployment.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets and sets a short description of the deployment.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets and sets the port that the target server is listening on.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Gets and sets the name of the instance of the target server that deployment has been done on or scheduled to take place on.
        /// </summary>
        public string ServiceInstanceName { get; set; }

        /// <summary>
        /// Gets and sets the deployment status.
        /// </summary>
        public IntegrationDeploymentStatus Status { get; set; }

        /// <summary>
        /// Gets and sets the source path of the integration.
        /// </summary>
        public string SourcePath { get; set; }

        /// <summary>
        /// Gets and sets the Content xml of the integration file.
        /// </summary>
        public string ContentXML { get; set; }

        /// <summary>
        /// Gets and sets if the deployment is for testing purposes.
        /// </summary>
        public bool IsTest { get; set; }

        /// <summary>
        /// Gets and sets the timestamp of deployment.
        /// </summary>
        public DateTime DeploymentTimestamp { get; set; }

        /// <summary>
        /// Gets and sets the deployment schedule.
        /// </summary>
        public DeploymentSchedule DeploymentSchedule { get; set; }

        /// <summary>
        ///  Gets and sets the deployment Messages.
        /// </summary>
        public List<string> Messages { get; set; }

        /// <summary>
        /// Gets and sets the deployment RetrySettings.
        /// </summary>
        public DeploymentRetrySettings DeploymentRetrySettings { get; set; }

        /// <summary>
        /// Gets and sets the deployment plan name.
        /// </summary>
        public string DeploymentPlanName { get; set; }

        /// <summary>
        /// Gets the checksum for the deployment.
        /// </summary>
        public string Checksum
        {
            get 
            {
                // The checksum is recomputed on every read from the full serialized XML, so a
                // change to any serialized property changes it. Example: two deployments that
                // differ only in GUID have different checksums.
                return GetChecksum(Serializer.ToString(this));
            }
        }

        /// <summary>
        /// Gets or sets the Overwrite property.
        /// </summary>
        public bool Overwrite { get; set; }

        /// <summary>
        /// Generates the checksum string.
        /// </summary>        
        /// <returns>checksum as string</returns>
        private string GetChecksum(string xml)
        {
            // An empty string is returned only if hashing throws before the assignment runs, and
            // in that case the exception propagates anyway.
            string checksum = string.Empty;
            using (MD5 md5Hash = MD5.Create())
            {
                // Convert the input string to a byte array and compute the hash.
                byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(xml));

                // Format the hashed bytes as a hexadecimal string.
                checksum = BitConverter.ToString(data).Replace("-", string.Empty);
            }

            // The result is 32 uppercase hex characters, since the 16 MD5 bytes are formatted as
            // "AB-CD-..." and the dashes are removed.
            return checksum;
        }
    }

    /// <summary>
    /// This is a deployment aimed at a single server named in TargetServer.
    /// </summary>
    public class IntegrationDeployment : Deployment
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public IntegrationDeployment() 
        { 
        }
        #endregion Constructors

        /// <summary>
        /// Gets and sets the target server 
        /// </summary>
        public string TargetServer 
        { get; set; }

        /// <summary>
        /// Returns a deep copy of this instance
        /// </summary>
        public IntegrationDeployment Clone()
        {
            // The clone receives a new GUID, so it is a distinct deployment rather than an
            // identical copy. DeploymentPlanName and Description are not copied, so they take
            // their constructor defaults. A null Messages list or null DeploymentRetrySettings
            // makes this throw.
            var obj = new IntegrationDeployment
                      {
                          GUID = Guid.NewGuid(),
                          Name = Name,
                          TargetServer = TargetServer,
                          Port = Port,
                          ServiceInstanceName = ServiceInstanceName,
                          Status = Status,
                          SourcePath = SourcePath,
                          ContentXML = ContentXML,
                          IsTest = IsTest,
                          DeploymentTimestamp = DeploymentTimestamp,
                          DeploymentSchedule = ClassUtility.DeepClone(this.DeploymentSchedule),
                          Messages = new List<string>(Messages),
                          DeploymentRetrySettings = this.DeploymentRetrySettings.Clone(),
                          Overwrite = Overwrite
                      };
            return obj;
        }
    }

    /// <summary>
    /// This is a deployment aimed at several servers at once.
    /// </summary>
    public class ScheduledIntegrationDeployment : Deployment
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public ScheduledIntegrationDeployment()
        {
            // The list starts empty so that Clone can copy it; if it is later set to null, Clone
            // throws.
            TargetServers = new List<string>();
        }
        #endregion Constructors

        /// <summary>
        /// Gets and sets a collection of target servers to deploy to.
        /// </summary>
        public List<string> TargetServers { get; set; }

        /// <summary>
        /// Returns a deep copy of this instance.
        /// </summary>
        public ScheduledIntegrationDeployment Clone()
        {
            // As with IntegrationDeployment.Clone, the copy gets a new GUID, and
            // DeploymentPlanName and Description are not carried over. The list copies are
            // independent of the source object.
            var obj = new ScheduledIntegrationDeployment
            {
                GUID = Guid.NewGuid(),
                Name = Name,
                TargetServers = new List<string>(TargetServers),
                Port = Port,
                ServiceInstanceName = ServiceInstanceName,
                Status = Status,
                SourcePath = SourcePath,
                ContentXML = ContentXML,
                IsTest = IsTest,
                DeploymentTimestamp = DeploymentTimestamp,
                DeploymentSchedule = ClassUtility.DeepClone(this.DeploymentSchedule),
                Messages = new List<string>(Messages),
                DeploymentRetrySettings = this.DeploymentRetrySettings.Clone(),
                Overwrite = Overwrite
            };

            return obj;
        }
    }

    /// <summary>
    /// This client sends action request XML to the Integration Service over HTTP, using a new
    /// channel for each call.
    /// </summary>
    public class AutomationTaskClient
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public AutomationTaskClient()
        {
            // Create a default base address using the default server name and service port from the app.config file.
            var server = AppConfigExtensions.Get<string>("ServiceSettings.DefaultServerName", "localhost");
            // The same configuration key and fallback as Deployment.Port are used, so both default
            // to the same service port.
            var port = AppConfigExtensions.Get<int>("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);
            BaseAddress = $"http://{server}:{port}/Integration";
        }

        #endregion Constructors

        /// <summary>
        /// Gets and sets the base address of the Integration Service to connect to.
        /// </summary>
        public string BaseAddress { get; set; }

        /// <summary>
        /// Executes the integration action request on the Integration Service at the provided BaseAddress. By default Execute uses the 
        /// ServiceSettings.DefaultServerName and ServiceSettings.DefaultPort properties in the app.config file of the calling executable to create a 
        /// Uri string with address http://DefaultServerName:DefaultPort/Integration.  This address can be changed by setting 
        /// the BaseAddress property.
        /// </summary>
        /// <param name="request">Some request type valid for the Integration Service.</param>
        /// <returns>Contract encapsulating the results of running the request.</returns>
        /// <exception cref="ArgumentException" >Throws an ArgumentException when the actionRequest is null.</exception>
        public IntegrationActionResponse Execute(IntegrationActionRequest request)
        {
            // A null request is rejected before any network call is made. The exception is an
            // ArgumentException, not an ArgumentNullException.
            if (request == null)
            {
                throw new ArgumentException("The automation request can not be null.");
            }

            // The request is serialized to XML and sent through the string overload, so both
            // overloads take the same path.
            return Execute(request.ToXML());
        }

        /// <summary>
        /// Executes the integration action request on the Integration Service at the provided BaseAddress. By default Execute uses the 
        /// ServiceSettings.DefaultServerName and ServiceSettings.DefaultPort properties in the app.config file of the calling executable to create a 
        /// Uri string with address http://DefaultServerName:DefaultPort/Integration.  This address can be changed by setting 
        /// the BaseAddress property.
        /// </summary>
        /// <param name="integrationActionRequestXml">Xml describing a request valid for the Integration Service.</param>
        /// <returns>Contract encapsulating the results of running the request.</returns>
        public IntegrationActionResponse Execute(string integrationActionRequestXml)
        {
            // Each call opens and disposes its own factory and channel; disposal closes the
            // channel, or aborts it if the channel is faulted.
            using (var client = new IntegrationAutomationServiceWebClient(new Uri(BaseAddress)))
            {
                var result = client.ExecuteAction(new Seagull.Services.Integration.Contracts.ExecuteActionRequest
                {
                    XML = integrationActionRequestXml,
                });

                // The raw XML is parsed into a typed response; a malformed result surfaces as a
                // deserialization exception from this call.
                IntegrationActionResponse response = ActionResponse.FromXML<IntegrationActionResponse>(result.ResultXml);
                // XML is marked XmlIgnore, so the original text is attached after parsing so that
                // callers can still read it.
                response.XML = result.ResultXml;
                return response;
            }
        }
    }

    #endregion Gonified
}
