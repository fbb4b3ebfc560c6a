using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using Caliburn.Micro;
using Ninject;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Framework.Utility;
using Seagull.IntegrationUI.Management.ServiceProxy;

namespace Seagull.IntegrationUI.Management.Models
{
    /// <summary>
    /// Represents an IntegrationServerCollection model.
    /// </summary>
    public class IntegrationServerCollection
        : BindableCollection<IntegrationServer>, Interfaces.IModelCollection
    {
        #region constructor
        /// <summary>
        /// Initializes a new instance of the IntegrationServerCollection class.
        /// </summary>
        [Inject]
        public IntegrationServerCollection(IKernel kernel)
        {
            // The kernel is stored but not used in the code shown.
            _kernel = kernel;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Initialize the IntegrationServerCollection. This method sets up
        /// default instances of the IntegrationServerCollection.
        /// </summary>
        private void Initialize()
        {
            // Add the machine service
            IntegrationServiceConnectionInfo machineConnectionInfo =
                new IntegrationServiceConnectionInfo();
            // A failure while adding the machine entry also skips the desktop service check, and
            // both are logged as a single error.
            try
            {
                // Because the MDS dlls have a service created through
                // a setup project, we should always assume that these
                // exist and are setup. As a result, we should just
                // create the connection info.
                machineConnectionInfo.Address = Environment.MachineName;
                AddIntegrationServer(machineConnectionInfo);

                // Add the local user service (if running)
                // Note: We need to check if the user is running a service
                // or not. If they are not, then don't add the service. The
                // way we do this is by looking at the service instance name
                // based on the machine and user name. Run the discovery
                // service to see if there is a running service with that
                // instance name.
                machineConnectionInfo = new IntegrationServiceConnectionInfo();
                machineConnectionInfo.Address = Environment.MachineName;
                machineConnectionInfo.ServiceInstanceName =
                    string.Format(
                        "Desktop-{0}-{1}",
                        Environment.UserName,
                        System.Diagnostics.Process.GetCurrentProcess().SessionId);
                // The per-user desktop service is only added when discovery reports it running.
                if (IntegrationServiceConnectionMonitor.IsServiceRunning(
                    machineConnectionInfo))
                {
                    AddIntegrationServer(machineConnectionInfo);
                }
            }
            catch (Exception e)
            {
                _log.Error(
                    "Unable to add integration server {0}. Details: {1}",
                    machineConnectionInfo.ToString(),
                    e.FlattenMessage());
            }
        }

        /// <summary>
        /// Connect to the specified server.
        /// </summary>
        /// <param name="server"></param>
        private void Connect(IntegrationServer server)
        {
            // Make sure that the server is not null
            if (server == null)
            {
                // A null server is ignored without logging.
                return;
            }

            // Attempt the connection
            try
            {
                server.Connect(server.ServiceConnectionInfo);
            }
            catch (Exception e)
            {
                _log.Error(
                    "Unable to connect to integration server {0}. Details: {1}",
                    server.ServiceConnectionInfo.ToString(),
                    e.FlattenMessage());
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the ActiveItem.
        /// </summary>
        public IntegrationServer ActiveItem
        {
            get
            {
                // Make sure that there is at least one item in the collection
                if (this.Count == 0)
                {
                    return null;
                }

                // Now return a default item if _activeItem is unset
                if (_activeItem == null)
                {
                    // When nothing is selected the first server is the default, so the getter
                    // returns null only for an empty collection.
                    return this[0];
                }

                // Gauranteed to return an item
                return _activeItem;
            }

            // A value not in the collection clears the selection, which the getter then treats as
            // the first item.
            set
            {
                // Make sure that we set a valid value
                _activeItem = this.Contains(value) ? value : null;

                if(_activeItem != null)
                {
                    Connect(_activeItem);
                }

                // Notify
                NotifyOfPropertyChange(PropertyUtility.GetPropertyName(() => this.ActiveItem));
            }
        }

        /// <summary>
        /// Gets whether the user has the ability to connect a server to
        /// this collection.
        /// </summary>
        public bool CanConnect { get { return true; } }

        /// <summary>
        /// Gets whether the user has the ability to remove a server to
        /// this collection.
        /// </summary>
        public bool CanRemove { get { return true; } }
        #endregion

        #region Integration Server connection methods
        /// <summary>
        /// Try to refresh the connection of all connect integration managers.
        /// </summary>
        public void RefreshConnection()
        {
            // Iterate through each server and refresh the connection
            foreach (IntegrationServer server in this)
            {
                server.RefreshConnection();
            }
        }

        /// <summary>
        /// Try to refresh the connection of a specified connected server.
        /// </summary>
        /// <param name="guid">The guid of the server to refresh.</param>
        public void RefreshConnection(Guid guid)
        {
            // Make sure that there is an entry with the matching GUID
            IntegrationServer server
                = this.Where(name => name.GUID == guid).FirstOrDefault();
            if (server == null)
            {
                _log.Error(
                    "Unable to refresh integration server connection for {0}. " +
                    "Entry not found in collection.",
                    guid.ToString());
                return;
            }

            // Force a connection refresh
            server.RefreshConnection();
        }

        /// <summary>
        /// Add and connect to an IntegrationServer.
        /// </summary>
        /// <param name="serviceConnectionInfo"></param>
        public IntegrationServer Connect(IntegrationServiceConnectionInfo serviceConnectionInfo)
        {
            // Create a new entry for the entry collection
            IntegrationServer server = new IntegrationServer();

            // Attempt to connect, otherwise use a default service
            try
            {
                // A failed connection is logged and the server is still made active and added, so
                // callers get an entry whatever the outcome.
                server.Connect(serviceConnectionInfo);
            }
            catch (Exception e)
            {
                _log.Error(
                    "Unable to connect to integration server {0}. Details: {1}",
                    server.ServiceConnectionInfo.ToString(),
                    e.FlattenMessage());
            }

            // Set the active manager and add to the collection
            this.Add(server);
            this.ActiveItem = server;

            // Return the item
            return server;
        }

        /// <summary>
        /// Remove the IntegrationServer from the collection.
        /// </summary>
        /// <param name="guid"></param>
        public void Remove(Guid guid)
        {
            // Make sure that there is an entry with the matching GUID
            IntegrationServer server = null;
            foreach (IntegrationServer currentServer in this)
            {
                if (currentServer.GUID == guid)
                {
                    server = currentServer;
                    break;
                }
            }

            // Only remove the entry. We don't have to try to disconnect because
            // it will be recreated through the discovery service
            if (server != null)
            {
                // This resolves to the base collection's Remove(IntegrationServer), not this Guid
                // overload.
                this.Remove(server);
                return;
            }

            // Throw an exception because an unknown GUID was passed in
            var message = string.Format(
                "Unable to remove integration server ID {0} because it does not exist as a connected server.",
                guid.ToString());
            // Unlike RefreshConnection(Guid), an unknown GUID here throws instead of logging.
            throw new Exception(message);
        }

        /// <summary>
        /// Checks to see if an IntegrationServer exists in the collection and connects
        /// it if it is discovered.
        /// Returns the integration server as determined by the following rules:
        ///     (1) if there is an existing connection in the collection, return the object.
        ///     (2) if there is no connection in the collection, create one.
        /// </summary>
        /// <param name="integrationServiceConnectionInfo"></param>
        /// <returns></returns>
        public IntegrationServer AddIntegrationServer(
            IntegrationServiceConnectionInfo integrationServiceConnectionInfo)
        {
            // Create a new entry for the entry collection
            IntegrationServer newIntegrationServerEntry = new IntegrationServer();

            // Copy the connection information into the collection member.
            newIntegrationServerEntry.ServiceConnectionInfo = integrationServiceConnectionInfo;

            // Overwrite the service port with any configuration settings
            // so that we know the IP that we are attempting to connect to.
            // If the service name is "Service" or "Desktop", then we have
            // a predefined service.
            try
            {
                // Entries with no instance name keep their given port, since no setting name can
                // be formed.
                if (!string.IsNullOrWhiteSpace(
                    integrationServiceConnectionInfo.ServiceInstanceName))
                {
                    string predefinedName
                        = integrationServiceConnectionInfo.ServiceInstanceName;

                    // Every "Desktop-user-session" name maps to one setting, e.g. "Desktop-bob-2"
                    // reads DesktopServiceInstancePort.
                    if (integrationServiceConnectionInfo.ServiceInstanceName.StartsWith(
                        "Desktop", StringComparison.InvariantCultureIgnoreCase))
                    {
                        predefinedName = "Desktop";
                    }

                    // See if we have an override via configuration settings
                    var portSettingName =
                        string.Format("{0}ServiceInstancePort", predefinedName);
                    System.Collections.Specialized.NameValueCollection configuration =
                        ConfigurationManager.AppSettings;
                    if (configuration != null)
                    {
                        string portSetting = configuration[portSettingName];
                        if (!string.IsNullOrWhiteSpace(portSetting))
                        {
                            // A non-numeric setting throws here, is logged, and makes the method
                            // return null without adding the entry.
                            newIntegrationServerEntry.ServiceConnectionInfo.ServicePort
                                = Convert.ToInt32(portSetting);
                        }
                    }
                }

                // Add the entry to the collection
                this.Add(newIntegrationServerEntry);
            }
            catch (Exception e)
            {
                _log.Error(
                    "Unable to add integration server {0}. Details: {1}",
                    integrationServiceConnectionInfo.ToString(),
                    e.FlattenMessage());

                // Return nothing
                return null;
            }

            return newIntegrationServerEntry;
        }
        #endregion

        #region Fields
        static private Log _log = new Log();
        readonly private IKernel _kernel;
        IntegrationServer _activeItem;
        #endregion
    }
}
