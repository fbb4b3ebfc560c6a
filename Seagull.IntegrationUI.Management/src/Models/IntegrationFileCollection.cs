/*
 * A bindable collection of integration files. It loads and removes files through a service client,
 * tracks an active file, and reports whether any file's integrations can start or stop. Load and
 * Reload hand the work to ServiceClient.LoadIntegrationFile, passing this collection along.
 * Removal by path or by GUID goes through RemoveIntegrationFile, which tells the service before
 * dropping the item locally. Every collection change, and each load or remove, rebuilds
 * HistoryFilterList from scratch as a two-level tree of files and their integrations.
 */
namespace Seagull.IntegrationUI.Management.Models
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ServiceModel;
    using System.Linq.Expressions;
    using System.Collections.Specialized;

    using Caliburn.Micro;

    using Seagull.IntegrationUI.Messaging.Models;

    using Seagull.Framework.Logging;
    using Seagull.Framework.Utility;

    using Seagull.IntegrationUI.Management;
    using Seagull.IntegrationUI.Management.Models.Interfaces;

    using Ninject;

    #endregion

    public class IntegrationFileCollection : BindableCollection<IntegrationFile>, IModelCollection
    {
        #region Private Members

        /// <summary>
        /// Shared by every instance; only Load writes to it, when it is called without a service
        /// client.
        /// </summary>
        private static Log _log = new Log();
        /// <summary>
        /// The explicit selection; null means ActiveItem falls back to the first file.
        /// </summary>
        private IntegrationFile _activeItem;

        #endregion // Private Members
        #region Constructors

        /// <summary>
        /// HistoryFilterList is created here so that the first collection change finds a list to
        /// clear and refill.
        /// </summary>
        [Inject()]
        public IntegrationFileCollection()
        {
            HistoryFilterList = new List<HistoryFilterItem>();
        }

        #endregion // Constructors

        #region IModelCollection Properties

        /// <summary>
        /// Returns null when the collection is empty and the first file when nothing is chosen. The
        /// setter stores only members of this collection. For example, with two files and no
        /// selection the getter gives this[0]; assigning a file from another collection stores
        /// null, so the getter again gives this[0].
        /// </summary>
        public IntegrationFile ActiveItem
        {
            get
            {
                if(Count == 0)
                    return null;

                if(_activeItem == null)
                    return this[0];

                return _activeItem;
            }
            set
            {
                _activeItem = Contains(value) 
                                  ? value 
                                  : null;

                // Raised even when the setter rejected the value and stored null.
                NotifyOfPropertyChange(PropertyUtility.GetPropertyName<IntegrationFile>(() => ActiveItem));
            }
        }

        public bool CanLoad
        {
            get { return true; }
        }

        public bool CanRemove
        {
            get { return Count > 0; }
        }

        public bool CanReload
        {
            get { return true; }
        }

        /// <summary>
        /// True as soon as one file's integration collection reports CanStart; files with a null
        /// collection are skipped, and an empty collection gives false.
        /// </summary>
        public bool CanStart
        {
            get
            {
                foreach (var integrationFile in this)
                {
                    if(integrationFile.IntegrationCollection != null)
                        if(integrationFile.IntegrationCollection.CanStart)
                            return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Same rule as CanStart, using each integration collection's CanStop.
        /// </summary>
        public bool CanStop
        {
            get
            {
                foreach (var integrationFile in this)
                {
                    if(integrationFile.IntegrationCollection != null)
                        if(integrationFile.IntegrationCollection.CanStop)
                            return true;
                }
                return false;
            }
        }

        #endregion // IModelCollection Properties
        #region Public Properties

        /// <summary>
        /// Load and Reload do nothing without it, while RemoveIntegrationFile still removes the
        /// item locally.
        /// </summary>
        public IntegrationServiceClient ServiceClient
        {
            get;
            set;
        }

        #endregion // Public Properties
        /// <summary>
        /// UpdateHistoryFilterList clears and refills this same list instance, so code holding the
        /// reference sees the current tree.
        /// </summary>
        public List<HistoryFilterItem> HistoryFilterList { get; set; }


        #region IModelCollection Methods

        /// <summary>
        /// Assigns messages first so the out parameter is set on the early return. Returns null and
        /// logs an error when ServiceClient is missing; otherwise returns whatever the client
        /// produced.
        /// </summary>
        public IntegrationFile Load(string integrationFilePathName, out List<string> messages)
        {
            messages = null;

            if(ServiceClient == null)
            {
                _log.Error("Can not load integration file for path {0} because there is no service client connection object.",
                           integrationFilePathName);
                return null;
            }

            // Passes false here, while Reload passes true for the same kind of call.
            var integrationFile = ServiceClient.LoadIntegrationFile(integrationFilePathName, this, false, out messages);

            UpdateHistoryFilterList();

            return integrationFile;
        }

        /// <summary>
        /// Matches SourcePath with ordinal, case-sensitive string equality, and the first match
        /// wins. With no match, null is passed on and RemoveIntegrationFile throws, so the filter
        /// list is not rebuilt.
        /// </summary>
        public void Remove(string integrationFilePathName)
        {
            IntegrationFile integrationFileToRemove = null;
            foreach (var integrationFile in this)
            {
                if(integrationFile.SourcePath == integrationFilePathName)
                {
                    integrationFileToRemove = integrationFile;
                    break;
                }
            }

            RemoveIntegrationFile(integrationFileToRemove);
            UpdateHistoryFilterList();
        }

        /// <summary>
        /// Same as the path overload, but it matches on GUID.
        /// </summary>
        public void Remove(Guid guid)
        {
            IntegrationFile integrationFileToRemove = null;
            foreach (var integrationFile in this)
            {
                if(integrationFile.GUID == guid)
                {
                    integrationFileToRemove = integrationFile;
                    break;
                }
            }

            RemoveIntegrationFile(integrationFileToRemove);
            UpdateHistoryFilterList();
        }

        /// <summary>
        /// Notifies the service by GUID first, then removes the item locally. Null input throws a
        /// plain Exception, which the two Remove overloads let propagate.
        /// </summary>
        public void RemoveIntegrationFile(IntegrationFile itemToRemove)
        {
            if(itemToRemove != null)
            {
                if(ServiceClient != null)
                {
                    ServiceClient.RemoveIntegrationFile(itemToRemove.GUID);
                }

                // Calls the inherited Remove(T) with the item itself, which raises
                // CollectionChanged and so rebuilds the filter list.
                Remove(itemToRemove);

                // Compares the backing field, not ActiveItem, so the implicit first-file fallback
                // is not cleared. Going through the setter raises the change notification.
                if(_activeItem == itemToRemove)
                    ActiveItem = null;
            }
            else
            {
                var message = "Unable to remove integration file because it does not exist as a loaded integration.";
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Deploys the selected integration file again from its source path, replacing the loaded copy.
        /// </summary>
        public void Reload()
        {
            // Uses ActiveItem, so with no explicit choice the first file is reloaded. The returned
            // file becomes ActiveItem only if it is in this collection; otherwise the setter
            // stores null. The messages are discarded.
            var integrationFile = ActiveItem;
            if (integrationFile == null || ServiceClient == null)
                return;

            List<string> messages;
            ActiveItem = ServiceClient.LoadIntegrationFile(integrationFile.SourcePath, this, true, out messages);
            UpdateHistoryFilterList();
        }

        /// <summary>
        /// Starts each integration of each file without consulting CanStart.
        /// </summary>
        public void Start()
        {
            foreach (var integrationFile in this)
            {
                foreach (var integration in integrationFile.IntegrationCollection)
                {
                    integration.Start();
                }
            }
        }

        /// <summary>
        /// Stops each integration of each file without consulting CanStop.
        /// </summary>
        public void Stop()
        {
            foreach (var integrationFile in this)
            {
                foreach (var integration in integrationFile.IntegrationCollection)
                {
                    integration.Stop();
                }
            }
        }

        #endregion // IModelCollection Methods

        /// <summary>
        /// The base call comes first, so CollectionChanged handlers run before the filter list
        /// reflects the change.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);

            UpdateHistoryFilterList();
        }

        /// <summary>
        /// Builds one non-selectable, expanded parent per file and one selectable child per
        /// integration. Each child carries the file GUID, the integration GUID and the service
        /// instance name read through the integration's own ServiceClient. For example, files with
        /// 3 and 0 integrations give two parents, with three children under the first. Nothing is
        /// marked selected.
        /// </summary>
        private void UpdateHistoryFilterList()
        {
            HistoryFilterList.Clear();

            foreach (var integrationFile in this)
            {
                var integrationFileItem = new HistoryFilterItem()
                                              {
                                                  DisplayName = integrationFile.Name,
                                                  IntegrationFileGUID = integrationFile.GUID,
                                                  IsSelectable = false,
                                                  IsExpanded = true
                                              };

                foreach (var integration in integrationFile.IntegrationCollection)
                {
                    var integrationItem = new HistoryFilterItem()
                                              {
                                                  DisplayName = integration.Name,
                                                  IntegrationFileGUID = integrationFile.GUID,
                                                  IntegrationGUID = integration.GUID,
                                                  ServiceInstanceName = integration.ServiceClient.ServiceConnectionInfo.ServiceInstanceName,
                                                  IsSelectable = true,
                                                  IsExpanded = true
                                              };

                    integrationFileItem.Items.Add(integrationItem);
                }

                HistoryFilterList.Add(integrationFileItem);
            }
        }

        /// <summary>
        /// Returns a new list with the same shape as HistoryFilterList and leaves that field
        /// untouched. Only the first integration found in file order is marked IsSelected. For
        /// example, file A with no integrations followed by file B with two selects B's first
        /// child.
        /// </summary>
        public List<HistoryFilterItem> CreateHistoryFilterList()
        {
            var isFirst = true;
            var list = new List<HistoryFilterItem>();

            foreach (var integrationFile in this)
            {
                var integrationFileItem = new HistoryFilterItem()
                {
                    DisplayName = integrationFile.Name,
                    IntegrationFileGUID = integrationFile.GUID,
                    IsSelectable = false,
                    IsExpanded = true
                };

                foreach (var integration in integrationFile.IntegrationCollection)
                {
                    var integrationItem = new HistoryFilterItem()
                    {
                        DisplayName = integration.Name,
                        IntegrationFileGUID = integrationFile.GUID,
                        IntegrationGUID = integration.GUID,
                        ServiceInstanceName = integration.ServiceClient.ServiceConnectionInfo.ServiceInstanceName,
                        IsSelectable = true,
                        IsExpanded = true
                    };

                    // isFirst turns false after the first child, so at most one item is selected
                    // across all files.
                    if(isFirst)
                    {
                        integrationItem.IsSelected = true;
                        isFirst = false;
                    }

                    integrationFileItem.Items.Add(integrationItem);
                }

                list.Add(integrationFileItem);
            }

            return list;
        }
    }
}
