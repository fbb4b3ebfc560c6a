using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Seagull.Services.Integration.Management;
using Seagull.Services.Performance;

namespace Seagull.IntegrationUI.Management.Models
{
    /// <summary>
    /// Runs a background loop that hashes the client's integration file checksums and the server's,
    /// and calls onChange when the two hashes differ. Every loop started from one instance shares
    /// one cancellation source, so Cancel stops them all.
    /// </summary>
    public class IntegrationFileChangeMonitor
    {
        #region Fields



        #endregion



        #region Constructors

        public IntegrationFileChangeMonitor()
        {

        }

        #endregion



        #region Events/Delegates



        #endregion



        #region Enums

        /// <summary>
        /// Intersection hashes only server files whose GUID is also in the client collection. Union
        /// hashes every server file.
        /// </summary>
        public enum MonitorMethod
        {
            Intersection,
            Union,
            // The dashboard's names: the console watches every file of the service, the builder its own.
            FromService = Union,
            FromFile = Intersection
        }

        #endregion



        #region Properties

        private bool _enabled;
        /// <summary>
        /// Gates each check. While false, the loop blocks on _monitorAllEvent until this is set
        /// true or the task is cancelled. Setting true always signals the event; setting false
        /// resets it only when the value changes.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                if (value == true)
                {
                    _monitorAllEvent.Set();
                }
                else
                {
                    if (value != _enabled)
                    {
                        _monitorAllEvent.Reset();
                    }
                }

                _enabled = value;
            }
        }

        /// <summary>
        /// Manual reset, created unsignalled. No check runs until Enabled is set true, and checks
        /// keep running while it stays signalled.
        /// </summary>
        private ManualResetEvent _monitorAllEvent = new ManualResetEvent(false);

        private CancellationTokenSource _cancelTokenSource = new CancellationTokenSource();

        #endregion

        #region Private/Protected Methods



        #endregion

        #region Public Methods

        /// <summary>
        /// This method starts a parallel task that monitors an integration file
        /// against a server.  On any interval, this will check to see if the
        /// file on the server matches the local file.  
        /// </summary>
        public void Monitor(
            IntegrationServer serviceServerToWatchIn,
            IntegrationServiceConnectionInfo serviceConnectionInfo,
            MonitorMethod monitorMethod,
            int frameMilliseconds,
            Action onChange,
            Action<Exception> onException)
        {
            // A null server starts no task and raises no callback.
            if (serviceServerToWatchIn == null)
            {
                return;
            }

            var cancelToken = _cancelTokenSource.Token;

            // LongRunning is used because the loop blocks on wait handles for its whole life.
            Task.Factory.StartNew(x =>
            {
                var integrationServer = serviceServerToWatchIn;
                try
                {
                    var waitEvents = new[] { cancelToken.WaitHandle };

                    // WaitAny returns 0 only when cancellation is signalled, which ends the loop.
                    // A timeout starts the next pass. For example, with frameMilliseconds 5000 a
                    // pass starts at most every five seconds, plus any time spent blocked while
                    // disabled.
                    while (WaitHandle.WaitAny(waitEvents, frameMilliseconds) != 0)
                    {
                        cancelToken.ThrowIfCancellationRequested();
                        var waitEvents2 = new[] { cancelToken.WaitHandle, _monitorAllEvent };
                        // Waits with no timeout while the monitor is disabled, and cancellation
                        // wakes it. The check after it throws OperationCanceledException, which
                        // the outer catch hands to onException.
                        WaitHandle.WaitAny(waitEvents2);
                        cancelToken.ThrowIfCancellationRequested();

                        try
                        {
                            // New service clients are built on every pass from the connection
                            // info.
                            IntegrationService intergrationService = new IntegrationService(
                                serviceConnectionInfo.Address,
                                serviceConnectionInfo.ServicePort,
                                serviceConnectionInfo.ServiceInstanceName);
                            IntegrationPerformanceService performanceService = new IntegrationPerformanceService(
                                serviceConnectionInfo.Address,
                                serviceConnectionInfo.ServicePort,
                                serviceConnectionInfo.ServiceInstanceName);

                            //Get the Clients integration file collection
                            IntegrationFileCollection clientIntegrationFileCollection = integrationServer.IntegrationFileCollection;
                            // A missing collection on either side skips this pass without
                            // reporting anything.
                            if (clientIntegrationFileCollection == null)
                            {
                                continue;
                            }

                            //Ask the server for it's intergration file collection.
                            var serverIntegrationFileCollection = intergrationService.GetIntegrationFileCollection();
                            if (serverIntegrationFileCollection == null)
                            {
                                continue;
                            }

                            //Calculate Checksums for both the client 
                            //and the server collections.
                            string clientCheckSum = CalculateClientIntegrationFileCollectionChecksum(clientIntegrationFileCollection);
                            // The client hash always covers every client file, while the server
                            // hash follows monitorMethod. Checksums are joined in collection
                            // order, so client files "A","B" and server files "B","A" hash
                            // differently and are reported as a change.
                            string serviceCheckSum = CalculateServiceIntegrationFileCollectionChecksum(serverIntegrationFileCollection, clientIntegrationFileCollection, monitorMethod);

                            if (clientCheckSum != serviceCheckSum)
                            {
                                //We have a difference detected,
                                //Invoke the onChange action.
                                if (onChange != null)
                                {
                                    // Runs on the monitor thread, not the UI thread. It fires
                                    // again on every pass for as long as the hashes differ.
                                    onChange();
                                }
                                //change event invoked, continue.
                                continue;
                            }
                        }
                        catch (System.ServiceModel.EndpointNotFoundException)
                        {

                        }
                        catch (Exception ex)
                        {
                            // An unreachable endpoint is ignored and retried next frame. Other
                            // errors go to onException and the loop keeps running.
                            if (onException != null)
                            {
                                onException(ex);
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Reached only when the loop itself throws, including on cancellation. The
                    // task ends here.
                    if (onException != null)
                    {
                        onException(ex);
                    }
                }


            }, cancelToken, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// This method just cancels any pending integration file watch.
        /// </summary>
        public void Cancel()
        {
            // Cancels every loop this instance started. The token source is never replaced.
            _cancelTokenSource.Cancel();
        }

        /// <summary>
        /// This method performs a checksum on the service integration
        /// file collection that was passed in.  The set of files that are included
        /// in the collection is driven by the monitor method.  Either intersection
        /// or union.
        /// </summary>
        private string CalculateServiceIntegrationFileCollectionChecksum(
            List<Seagull.Services.Integration.Management.IntegrationFile> integrationFileCollection,
            IntegrationFileCollection clientIntegrationFileCollection,
            MonitorMethod monitorMethod)
        {
            var checksumString = new StringBuilder();

            foreach (var integrationFile in integrationFileCollection)
            {
                // Membership is decided by GUID alone. The file checksums only feed the hash.
                if (monitorMethod == MonitorMethod.Intersection)
                {
                    //Does the client integration file collection have this file?                    
                    if (clientIntegrationFileCollection.FirstOrDefault(item => item.GUID == integrationFile.GUID)
                        != null)
                    {
                        checksumString.Append(integrationFile.Checksum);
                    }
                }
                else
                {
                    //for a list of all files, just append
                    checksumString.Append(integrationFile.Checksum);
                }

            }

            //Now find our checksum
            var md5Value = string.Empty;
            using (MD5 md5Instance = MD5.Create())
            {
                // BitConverter gives dash-separated uppercase hex pairs, 47 characters for 16
                // bytes. Both sides use the same format, so the strings compare directly.
                md5Value = BitConverter.ToString(md5Instance.ComputeHash(Encoding.UTF8.GetBytes(checksumString.ToString())));
            }

            return md5Value;
        }

        /// <summary>
        /// This method just calculates a checksum on the
        /// client IntegrationFileCollection.
        /// </summary>
        private string CalculateClientIntegrationFileCollectionChecksum(
            IntegrationFileCollection clientIntegrationFileCollection)
        {
            var checksumStringBuilder = new StringBuilder();
            // Appends the checksums in enumeration order. Reordering the collection changes the
            // hash.
            foreach (var integrationFile in clientIntegrationFileCollection)
            {
                checksumStringBuilder.Append(integrationFile.Checksum);
            }

            var clientChecksum = string.Empty;
            using (MD5 md5Instance = MD5.Create())
            {
                clientChecksum = BitConverter.ToString(md5Instance.ComputeHash(Encoding.UTF8.GetBytes(checksumStringBuilder.ToString())));
            }

            return clientChecksum;
        }

        #endregion
    }
}
