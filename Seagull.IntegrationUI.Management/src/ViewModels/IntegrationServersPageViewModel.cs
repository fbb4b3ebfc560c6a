/*
 * A page screen for integration servers. Its content switches between the server list and a
 * placeholder, depending on whether any server has loaded integration files. It combines start and
 * stop availability across each server's IntegrationFileCollection and forwards Start and Stop to
 * those collections after a permission check. It subscribes to the event aggregator on its first
 * activation, so messages are handled, and AddNewDeployment publishes, only after that.
 */
namespace Seagull.IntegrationUI.Management.ViewModels
{
    #region Using Directives

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.ServiceModel;
    using System.ServiceProcess;
    using System.Linq.Expressions;

    using Caliburn.Micro;

    using Seagull.Wpf;
    using Seagull.IntegrationUI.Management.ViewModels.Messages;
    using Seagull.IntegrationUI.Management.Models;
    using Seagull.IntegrationUI.Management.ViewModels.Interfaces;
    using Seagull.IntegrationUI.Management.Utilities;

    using Seagull.Framework.Logging;

    using Seagull.Wpf.Mvvm;

    using Ninject;

    #endregion

    public class IntegrationServersPageViewModel : PageViewModel, 
                                                   IHandle<DeletedIntegrationFileMessage>,
                                                   IHandle<NotifyParentCollectionPropertyChangeMessage>,
                                                   IPage<PageIdentifiers>
    {
        #region Private Members

        /// <summary>
        /// Null until the first OnActivate; AddNewDeployment checks it.
        /// </summary>
        private IEventAggregator _eventAggregator;

        private IntegrationServerCollection _integrationServerCollection;

        private NoIntegrationsViewModel _noIntegrationsViewModel;
        private IntegrationServerCollectionViewModel _integrationServerCollectionViewModel;

        #endregion // Private Members
        #region Constructors

        [Inject()]
        public IntegrationServersPageViewModel()
        {
            // The same server collection is kept in the field and passed to the child view model.
            var modelRoot = IoC.Get<ModelRoot>();

            _integrationServerCollection = modelRoot.IntegrationServerCollection;

            IntegrationServerCollectionViewModel = new IntegrationServerCollectionViewModel(modelRoot.IntegrationServerCollection);
            IntegrationServerCollectionViewModel.ConductWith(this);
            
            _noIntegrationsViewModel = new NoIntegrationsViewModel();
            _noIntegrationsViewModel.ConductWith(this);

            // Picks the initial content from HasIntegrationFiles.
            UpdateActiveView();
        }

        #endregion // Constructors
        #region Public Properties

        public IntegrationServerCollectionViewModel IntegrationServerCollectionViewModel
        {
            get { return _integrationServerCollectionViewModel; }
            set 
            { 
                _integrationServerCollectionViewModel = value;
                NotifyOfPropertyChange(() => IntegrationServerCollectionViewModel);
            }
        }

        #endregion // Public Properties

        /// <summary>
        /// True once any server's file collection can start; servers with a null collection are
        /// skipped.
        /// </summary>
        public bool CanStart
        {
            get
            {
                foreach (var integrationServer in _integrationServerCollection)
                {
                    var modelCollection = integrationServer.IntegrationFileCollection;

                    if(modelCollection != null)
                        if(modelCollection.CanStart)
                            return true;
                }
                return false;
            }
        }

        public bool CanStop
        {
            get
            {
                foreach (var integrationServer in _integrationServerCollection)
                {
                    var modelCollection = integrationServer.IntegrationFileCollection;

                    if(modelCollection != null)
                        if(modelCollection.CanStop)
                            return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Drives the content choice. For example, two servers with 0 and 1 files give true, so the
        /// server list is shown.
        /// </summary>
        public bool HasIntegrationFiles
        {
            get
            {
                foreach (var integrationServer in _integrationServerCollection)
                {
                    var modelCollection = integrationServer.IntegrationFileCollection;

                    if(modelCollection != null)
                        if(modelCollection.Count > 0)
                            return true;
                }
                return false;
            }
        }

        public void Start()
        {
            // Without permission it returns silently and changes nothing.
            if(!Utility.HasPermissionToAdministerIntegrations())
                return;

            BusyCursor.Wait();

            foreach (var integrationServer in _integrationServerCollection)
            {
                var modelCollection = integrationServer.IntegrationFileCollection;

                if(modelCollection != null)
                    modelCollection.Start();
            }

            // Re-raised so that bound controls re-evaluate after the state change.
            NotifyOfPropertyChange(() => CanStart);
            NotifyOfPropertyChange(() => CanStop);
        }

        public void Stop()
        {
            if(!Utility.HasPermissionToAdministerIntegrations())
                return;

            BusyCursor.Wait();

            foreach (var integrationServer in _integrationServerCollection)
            {
                var modelCollection = integrationServer.IntegrationFileCollection;

                if(modelCollection != null)
                    modelCollection.Stop();
            }

            NotifyOfPropertyChange(() => CanStart);
            NotifyOfPropertyChange(() => CanStop);
        }

        public void AddNewDeployment()
        {
            // Before the first activation, no message is sent.
            if(_eventAggregator != null)
                _eventAggregator.Publish(new AddNewDeploymentMessage());
        }

        #region IPage Members

        /// <summary>
        /// Refreshes each server view model, then picks the content again and re-raises all
        /// notifications.
        /// </summary>
        public void RefreshConnection()
        {
            if(IntegrationServerCollectionViewModel != null)
            {
                IntegrationServerCollectionViewModel.RefreshConnection();

                UpdateActiveView();
            }
        }

        #endregion


        #region IHandle Messages

        /// <summary>
        /// Re-raises the named property on this page, so child screens can make its bindings
        /// re-read values such as CanStart.
        /// </summary>
        public void Handle(NotifyParentCollectionPropertyChangeMessage message)
        {
            if(message == null)
                return;

            NotifyOfPropertyChange(message.PropertyName);
        }

        /// <summary>
        /// A deletion may leave no files, so the content view is picked again.
        /// </summary>
        public void Handle(DeletedIntegrationFileMessage message)
        {
            if(message == null)
                return;

            UpdateActiveView();
        }

        #endregion //IHandle Messages

        protected override void OnActivate()
        {
            // The null check keeps later activations from subscribing a second time.
            if(_eventAggregator == null)
            {
                _eventAggregator = IoC.Get<IEventAggregator>();

                _eventAggregator.Subscribe(this);
            }

            NotifyAll();

            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
        }

        public void SelectIntegrationServer(IntegrationServer integrationServer)
        {
            
        }

        private void UpdateActiveView()
        {
            var hasIntegrationFiles = HasIntegrationFiles;

            // The cast to IScreen gives both branches of the conditional operator a common type.
            ContentViewModel = hasIntegrationFiles 
                                   ? (IScreen) IntegrationServerCollectionViewModel 
                                   : _noIntegrationsViewModel;

            NotifyAll();
        }

        private void NotifyAll()
        {
            NotifyOfPropertyChange(() => CanStart);
            NotifyOfPropertyChange(() => CanStop);
            NotifyOfPropertyChange(() => HasIntegrationFiles);
            NotifyOfPropertyChange(() => IntegrationServerCollectionViewModel);
            NotifyOfPropertyChange(() => ContentViewModel);
        }

        public PageIdentifiers ID
        {
            get { return PageIdentifiers.IntegrationServers; }
        }
    }
}
