using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using System.Xml.Serialization;
using Seagull.Framework;
using Seagull.Framework.Services;
using Seagull.Services.Integration.Management;
using Seagull.Framework.Scripting;
using System.ServiceModel;
using System.Net.Sockets;
using Seagull.Framework.Extensions;

namespace Seagull.Integrations.Actions
{
	using Seagull.Scripting;

	/// <summary>
	///     An Action designed to tell a service to deploy an integration.
	/// </summary>
	[Serializable]
	[XmlRoot("DeploymentAction")]
	public class DeploymentAction : IntegrationAction
	{
		/// <summary>
		///     Initializes a new instance of the <see cref="DeploymentAction" /> class.
		/// </summary>
		public DeploymentAction()
		{
			this.InitializeProperties_DeploymentAction();
		}

		/// <summary>
		///		The event that is triggered when a deployment fails.
		/// </summary>
		public event Action<IntegrationAction, Exception, int> OnDeploymentFailedEvent;

		/// <summary>
		///     The event that is triggered when there is a deployment status changed.
		/// </summary>
		public event Action<IntegrationAction, string> OnDeploymentStatusChangedEvent;

		/// <summary>
		///     Gets or sets the server.
		/// </summary>
		/// <value>The server.</value>
		[XmlElement]
		[DefaultValue("")]
		public string Server
		{
			get;
			set;
		}

		/// <summary>
		///     Gets or sets the port.
		/// </summary>
		/// <value>The port.</value>
		[DefaultValue(5150)]
		[XmlElement]
		public int Port
		{
			get;
			set;
		}

		/// <summary>
		///     Gets or sets the name of the service instance.
		/// </summary>
		/// <value>The name of the service instance.</value>
		[XmlElement]
		[DefaultValue("")]
		public string ServiceInstanceName
		{
			get;
			set;
		}

		/// <summary>
		///     Gets or sets the source path.
		/// </summary>
		/// <value>The source path.</value>
		[DefaultValue("")]
		[XmlElement]
		public string SourcePath
		{
			get;
			set;
		}

		/// <summary>
		///     Gets or sets the integration file.
		/// </summary>
		/// <value>The integration file.</value>
		[XmlElement]
		public IntegrationFile IntegrationFile
		{
			get;
			set;
		}

		/// <summary>
		///     Gets or sets a value indicating whether this instance is test.
		/// </summary>
		/// <value><c>true</c> if this instance is test; otherwise, <c>false</c>.</value>
		[DefaultValue(false)]
		[XmlElement]
		public bool IsTest
		{
			get;
			set;
		}

		/// <summary>
		///     Gets or sets a value indicating whether [retry deployment].
		/// </summary>
		/// <value><c>true</c> if [retry deployment]; otherwise, <c>false</c>.</value>
		[XmlElement]
		[DefaultValue(true)]
		public bool RetryDeployment
		{
			get;
			set;
		}

		/// <summary>
		///     Gets or sets a value indicating whether [retry when service starts].
		/// </summary>
		/// <value><c>true</c> if [retry when service starts]; otherwise, <c>false</c>.</value>
		[DefaultValue(true)]
		[XmlElement]
		public bool RetryWhenServiceStarts
		{
			get;
			set;
		}

		/// <summary>
		///     Gets or sets the deployment retries.
		/// </summary>
		/// <value>The deployment retries.</value>
		[XmlElement]
		[DefaultValue(3)]
		public int DeploymentRetries
		{
			get;
			set;
		}

		/// <summary>
		///     Gets or sets the time between retries.
		/// </summary>
		/// <value>The time between retries.</value>
		[DefaultValue(30)]
		[XmlElement]
		public int TimeBetweenRetries
		{
			get;
			set;
		}

		/// <summary>
		///     Gets or sets the name of the deployment plan.
		/// </summary>
		/// <value>The name of the deployment plan.</value>
		[XmlElement]
		public string DeploymentPlanName
		{
			get;
			set;
		}

		/// <summary>
		///     Gets or sets the scheduled deployment GUID.
		/// </summary>
		/// <value>The scheduled deployment GUID.</value>
		[XmlElement]
		public Guid ScheduledDeploymentGUID
		{
			get;
			set;
		}

		/// <summary>
		///     Gets or sets a value indicating whether this <see cref="DeploymentAction" /> is overwrite.
		/// </summary>
		/// <value><c>true</c> if overwrite; otherwise, <c>false</c>.</value>
		[XmlElement]
		public bool Overwrite
		{
			get;
			set;
		}

		/// <summary>
		///     Initializes the properties.
		/// </summary>
		public void InitializeProperties_DeploymentAction()
		{
			this.Name = Properties.Resources.DefaultValue_DeploymentAction_Name;
			this.Server = Environment.MachineName;
			// Port and instance name come from app config when present, so a serialized
			// DefaultValue can differ from the value actually set here.
			this.Port = AppConfigExtensions.Get<int>("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);
			this.ServiceInstanceName = AppConfigExtensions.Get<string>("ServiceSettings.DefaultInstanceName", "Service");
			this.SourcePath = string.Empty;
			this.IsTest = false;
			this.RetryDeployment = true;
			this.RetryWhenServiceStarts = true;
			this.DeploymentRetries = 3;
			this.TimeBetweenRetries = 30;
			this.DeploymentPlanName = string.Empty;
			this.Overwrite = false;
		}

		/// <summary>
		/// Execute this action.
		/// </summary>
		/// <param name="actionContext"></param>
		/// <param name="actionProperties"></param>
		/// <returns></returns>
		protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
		{
			Seagull.Services.Integration.Management.IntegrationFile integrationFile = null;
			Seagull.Services.Integration.Management.DeployMethod deployMethod = Seagull.Services.Integration.Management.DeployMethod.Invalid;
			try
			{
				var status = string.Format(Properties.Resources.DeploymentAction_AttemptingToDeploy, Path.GetFileName(this.SourcePath), this.Server);
				// The status and failure events are raised only when a handler is attached.
				this.OnDeploymentStatusChangedEvent?.Invoke(this, status);
				// The integration file takes this action's name before it is serialized into
				// DeploySettings.
				this.IntegrationFile.Name = this.Name;

				DeploySettings ds = new DeploySettings();
				ds.IsTest = this.IsTest;
				ds.XMLContent = this.IntegrationFile.ToXML();
				ds.SourcePath = this.SourcePath;
				ds.Overwrite = this.Overwrite;

				var hostName = AddBracketsForIPV6Address(this.Server);
				var integrationService = new IntegrationService(hostName, this.Port, this.ServiceInstanceName);
				// The timestamp is recorded before the call, so it marks the attempt even when
				// deployment fails.
				Variables.DeploymentTimeStamp = DateTime.Now;
				integrationFile = integrationService.DeployIntegrationFileFromContent(ds, out deployMethod);
				Variables.DeployedIntegrationFile = integrationFile;
			}
			catch(FaultException exception)
			{
				// A FaultException means the service answered with a fault, so the method returns
				// at once and no retry is made.
				this.OnDeploymentFailedEvent?.Invoke(this, exception, 0);
				return base.OnRun(actionContext, actionProperties);
			}
			catch (Exception e)
			{
				this.OnDeploymentFailedEvent?.Invoke(this, e, 0);
			}

			// Retries happen only when no file came back; a null result with no exception also
			// counts as a failure.
			if (integrationFile == null && this.RetryDeployment)
			{
				this.RetryDeploymentInCaseOfFailure(actionContext);
			}

			return base.OnRun(actionContext, actionProperties);
		}

		/// <summary>
		/// Validate this action.
		/// </summary>
		protected override void OnValidate()
		{
			base.OnValidate();
		}

		/// <summary>
		/// Report an error.
		/// </summary>
		/// <param name="exception"></param>
		/// <param name="actionContext"></param>
		protected override void OnRunException(Exception exception, ActionContext actionContext)
		{
		}

		/// <summary>
		/// IPv6 literals need brackets to be used as a host in an endpoint address; for example,
		/// ::1 becomes [::1]. Host names and IPv4 addresses are returned unchanged.
		/// </summary>
		private string AddBracketsForIPV6Address(string hostName)
		{
			try
			{
				IPAddress ipAddress = IPAddress.Parse(hostName);

				if (ipAddress.AddressFamily == AddressFamily.InterNetworkV6)
				{
					return string.Format("[{0}]", hostName);
				}
			}
			catch (FormatException)
			{
				// not an ip address, do nothing			
			}

			return hostName;
		}

		private void RetryDeploymentInCaseOfFailure(ActionContext actionContext)
		{
			CancellationToken cancellationToken;
			// Cancelling the action signals this WaitHandle, so each WaitAny below returns 0 and
			// the waits and retries end.
			cancellationToken = this.CancelToken;

			// this is called when deployment fails and retry is specific - both default to true
			var timeBetweenRetryMillisec = this.TimeBetweenRetries * 1000;
			Seagull.Services.Integration.Management.IntegrationFile integrationFile = null;

			try
			{
				var handle = new WaitHandle[] { cancellationToken.WaitHandle };

				var hostName = AddBracketsForIPV6Address(this.Server);
				var integrationService = new IntegrationService(hostName, this.Port, this.ServiceInstanceName);

				if (this.RetryWhenServiceStarts)
				{
					// check if service has started, if it is not started
					// keep checking until it does
					bool serviceIsAlive = integrationService.IsAlive();
					if (!serviceIsAlive)
					{
						var status = string.Format(Properties.Resources.DeploymentAction_WaitingForServiceToStart, this.Server);
						this.OnDeploymentStatusChangedEvent?.Invoke(this, status);
						// Polls once a second with no upper limit, so this loops for as long as
						// the service stays down, or until the action is cancelled.
						while (WaitHandle.WaitAny(handle, 1000) != 0)
						{
							serviceIsAlive = integrationService.IsAlive();
							if (serviceIsAlive)
							{
								break;
							}
						}
					}
				}

				Seagull.Services.Integration.Management.DeployMethod outDeployMethod = Seagull.Services.Integration.Management.DeployMethod.Invalid;
				DeploySettings ds = new DeploySettings();
				ds.IsTest = this.IsTest;
				ds.XMLContent = this.IntegrationFile.ToXML();
				ds.SourcePath = this.SourcePath;
				ds.Overwrite = this.Overwrite;

				// With DeploymentRetries at zero or below, no retry is made. Each attempt waits
				// the full interval first, so the first retry comes TimeBetweenRetries seconds
				// after the wait for the service ends.
				for (int attempt = 1; attempt <= this.DeploymentRetries; attempt++)
				{
					if (WaitHandle.WaitAny(handle, timeBetweenRetryMillisec) != 0)
					{
						try
						{
							var status = string.Format(Properties.Resources.DeploymentAction_RetryingToDeploy, Path.GetFileName(this.SourcePath), this.Server, attempt);
							this.OnDeploymentStatusChangedEvent?.Invoke(this, status);
							Variables.DeploymentTimeStamp = DateTime.Now;
							integrationFile = integrationService.DeployIntegrationFileFromContent(ds, out outDeployMethod);
							Variables.DeployedIntegrationFile = integrationFile;

							if (integrationFile != null)
							{
								break;
							}

						}
						catch (FaultException exception)
						{
							this.OnDeploymentFailedEvent?.Invoke(this, exception, 0);
							// A fault from the service ends the retries; other exceptions are
							// reported with the attempt number and the loop goes on.
							break;
						}
						catch (Exception e)
						{
							this.OnDeploymentFailedEvent?.Invoke(this, e, attempt);
						}
					}
				}
			}
			catch (Exception e)
			{
				// Like the calls above, a failure while setting up the retry is only reported when
				// a handler is attached.
				if (integrationFile == null && this.OnDeploymentFailedEvent != null)
				{
					this.OnDeploymentFailedEvent(this, e, 0);
				}
			}
		}
	}
}
