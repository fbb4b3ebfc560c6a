/*
 * Shows the integration server collection as a list of per-server view models and keeps the
 * selection in step with the model's ActiveItem. A LinkedBindableCollection pairs each
 * IntegrationServer with a view model that is built once per item and conducted by this screen;
 * its indexers map in both directions. Selecting by index or by view model writes ActiveItem and
 * publishes messages on the event aggregator. The remove command removes the highlighted or
 * selected server by GUID, then moves the selection to the neighbour before it.
 */
namespace Seagull.IntegrationUI.Management.ViewModels
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.ServiceModel;
    using System.ServiceProcess;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq.Expressions;
    using Caliburn.Micro;

    using Seagull.Wpf;
    using Seagull.Wpf.Utilities;
    using Seagull.IntegrationUI.Management.Models;
    using Seagull.IntegrationUI.Management.Models.Interfaces;
    using Seagull.IntegrationUI.Management.ViewModels.Messages;

    using Ninject;

    using Seagull.Framework.Logging;
    using Seagull.Framework.Utility;
    using Seagull.IntegrationUI.Management.ViewModels.Interfaces;

    using Selection = Seagull.Wpf.Utilities.Selection;
    using Seagull.Wpf.Mvvm;

    #endregion

    public class IntegrationServerCollectionViewModel : Screen, ICollectionViewModel
    {
        #region Private Members

        /// <summary>
        /// Used only to record failures in RemoveIntegrationServerButtonClick.
        /// </summary>
        private static Log _log = new Log();

        /// <summary>
        /// The model whose ActiveItem follows the selection and from which servers are removed by
        /// GUID.
        /// </summary>
        private IntegrationServerCollection     _integrationServerCollection;
        /// <summary>
        /// Indexing with a view model gives its server, and indexing with a server gives its view
        /// model. It is created once, in InitializeViewModels; later ModelCollection assignments
        /// only swap its Source.
        /// </summary>
        private LinkedBindableCollection<IntegrationServerViewModel, IntegrationServer> _integrationServerViewModels;

        private IEventAggregator                _eventAggregator;

        private ICommand _removeIntegrationServerCommand;

        private IntegrationServerViewModel _selectedIntegrationServerViewModel;
        /// <summary>
        /// The setter treats -1 as "no selection".
        /// </summary>
        private int _selectedIntegrationServerIndex;

        #endregion // Private Members
        #region Constructors

        [Inject()]
        public IntegrationServerCollectionViewModel(IntegrationServerCollection integrationServerCollection)
        {
            // Resolved from the Caliburn IoC container rather than injected through the
            // constructor.
            _eventAggregator = IoC.Get<IEventAggregator>();
            _integrationServerCollection = integrationServerCollection;

            // On this first call the link collection is created and the CollectionChanged handler
            // is attached.
            InitializeViewModels(integrationServerCollection);


            // Each instance builds its own command here. The getter's null check never fires
            // after construction, so the CanClick check is not attached.
            _removeIntegrationServerCommand = new RelayCommand(_ => RemoveIntegrationServerButtonClick());
        }

        #endregion //Constructors
        #region Public Properties

        /// <summary>
        /// The getter returns the link collection's Source. The setter ignores values that are not
        /// IntegrationServerCollection. Because the link already exists after construction,
        /// InitializeViewModels does nothing here, so the CollectionChanged handler stays on the
        /// collection first given; only the field and Source change.
        /// </summary>
        public IModelCollection ModelCollection
        {
            get
            {
                return _integrationServerViewModels.Source as IModelCollection;
            }
            set
            {
                if(!(value is IntegrationServerCollection))
                    return;

                InitializeViewModels(value as IntegrationServerCollection);

                if(value is IntegrationServerCollection)
                {
                    _integrationServerCollection = value as IntegrationServerCollection;
                }

                _integrationServerViewModels.Source = value as BindableCollection<IntegrationServer>;

                NotifyOfPropertyChange(() => ModelCollection);
            }
        }

        public ObservableCollection<IntegrationServerViewModel> IntegrationServerCollectionViewModels
        {
            get { return _integrationServerViewModels; }
        }

        /// <summary>
        /// Maps the view model back to its server to set ActiveItem, and null clears it. It then
        /// publishes ChangeViewModelMessage even for null, so subscribers receive a null ViewModel
        /// when the selection is cleared.
        /// </summary>
        public IntegrationServerViewModel SelectedIntegrationServerViewModel
        {
            get
            {
                return _selectedIntegrationServerViewModel;
            }
            set
            {
                _selectedIntegrationServerViewModel = value;
                if (value == null)
                {
                    _integrationServerCollection.ActiveItem = null;
                }
                else
                {
                    _integrationServerCollection.ActiveItem = _integrationServerViewModels[value];
                }

                _eventAggregator.Publish(new ChangeViewModelMessage(value, _integrationServerCollection));
                NotifyOfPropertyChange(() => SelectedIntegrationServerViewModel);
            }
        }

        /// <summary>
        /// For -1 it only stores the value and notifies. Otherwise, for example index 2: the server
        /// at 2 is found, its view model is selected (setting ActiveItem and publishing
        /// ChangeViewModelMessage), then SelectIntegrationServerMessage is published with the
        /// resulting ActiveItem, so the two messages arrive in that order.
        /// </summary>
        public int SelectedIntegrationServerIndex
        {
            get
            {
                return _selectedIntegrationServerIndex;
            }
            set
            {
                _selectedIntegrationServerIndex = value;

                if(_selectedIntegrationServerIndex != -1)
                {
                    if(_integrationServerCollection != null)
                    {
                        var integrationServer = _integrationServerCollection[value];
                        if(integrationServer != null)
                        {
                            SelectedIntegrationServerViewModel = _integrationServerViewModels[integrationServer];
                        }
                    }
                    _eventAggregator.Publish(new SelectIntegrationServerMessage(_integrationServerCollection.ActiveItem));
                }

                NotifyOfPropertyChange(() => SelectedIntegrationServerIndex);
            }
        }

        /// <summary>
        /// Reverse lookup through the link; null when nothing is selected.
        /// </summary>
        private IntegrationServer SelectedIntegrationServer
        {
            get
            {
                if(SelectedIntegrationServerViewModel == null)
                    return null;

                return _integrationServerViewModels[SelectedIntegrationServerViewModel];
            }
        }

        #region Notifiable UI

        /// <summary>
        /// When set, the remove command targets this item instead of the selection and then clears
        /// it.
        /// </summary>
        public object HilightedItem { get; set; }

        #endregion // Notifiable UI

        public ICommand RemoveIntegrationServerCommand
        {
            get
            {
                if(_removeIntegrationServerCommand == null)
                {
                    _removeIntegrationServerCommand = new RelayCommand(_ => RemoveIntegrationServerButtonClick(),
                                                                       _ => CanClick);
                }
                return _removeIntegrationServerCommand;
            }
        }

        #endregion // Public Properties
        #region Public Methods

        /// <summary>
        /// Walks the model items and refreshes each paired view model, skipping any server with no
        /// view model.
        /// </summary>
        public void RefreshConnection()
        {
            foreach (var integrationServer in _integrationServerViewModels.Source)
            {
                var viewModel = _integrationServerViewModels[integrationServer];
                if(viewModel != null)
                    viewModel.RefreshConnection();
            }
        }

#endregion // Public Methods
        #region Private Methods

        /// <summary>
        /// Re-raises both notifications so bindings re-read the selection and the list after the
        /// model changes.
        /// </summary>
        private void IntegrationServerCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => SelectedIntegrationServerViewModel);
            NotifyOfPropertyChange(() => IntegrationServerCollectionViewModels);
        }

        /// <summary>
        /// Builds only on the first non-null call. The factory creates one view model per server
        /// and conducts it with this screen, so its activation follows this screen's.
        /// </summary>
        private void InitializeViewModels(IntegrationServerCollection integrationServerCollection)
        {
            if(integrationServerCollection == null)
                return;

            if(_integrationServerViewModels == null)
            {
                _integrationServerCollection = integrationServerCollection;
                integrationServerCollection.CollectionChanged += IntegrationServerCollection_CollectionChanged;

                _integrationServerViewModels = new LinkedBindableCollection<IntegrationServerViewModel, IntegrationServer>(integrationServerCollection, integrationServerItem =>
                    {
                        var viewModel = new IntegrationServerViewModel(integrationServerItem);

                        viewModel.ConductWith(this);

                        return viewModel;
                    });
            }
        }

        #endregion // Private Methods
        #region Private CMD Methods

        /// <summary>
        /// Removal requires a current selection, even when a highlighted item is the target. A
        /// highlighted object that is not an IntegrationServerViewModel, or has no paired server,
        /// aborts silently. Any exception is logged with its message and swallowed, so the
        /// selection steps that follow are skipped.
        /// </summary>
        private void RemoveIntegrationServerButtonClick()
        {
            try
            {
                var selectedItem = SelectedIntegrationServer;

                if(selectedItem == null)
                    return;

                IntegrationServer itemToRemove;
                if(HilightedItem == null)
                {
                    itemToRemove = selectedItem;
                }
                else
                {
                    var hilightedItem = HilightedItem as IntegrationServerViewModel;
                    if(hilightedItem == null)
                        return;

                    itemToRemove = _integrationServerViewModels[hilightedItem];
                    if(itemToRemove == null)
                        return;

                    HilightedItem = null;
                }

                // The index is taken before removal. Removing index 3 of 5 gives 2, which still
                // points at the same neighbour afterwards. Removing index 0 clamps to 0, which
                // then holds the former second item.
                var nextItemIndex = _integrationServerCollection.IndexOf(itemToRemove) -1;
                if(nextItemIndex < 0)
                    nextItemIndex = 0;

                var isRemovingSelection = itemToRemove == selectedItem;

                _integrationServerCollection.Remove(itemToRemove.GUID);

                // With no servers left, the selection is cleared and a null selection message goes
                // out.
                if(_integrationServerViewModels.Source.Count == 0)
                {
                    SelectedIntegrationServerViewModel = null;
                    _eventAggregator.Publish(new SelectIntegrationServerMessage(null));
                }
                else if(isRemovingSelection)
                {
                    // Runs only when the removed item was the selected one; removing some other
                    // highlighted item keeps the selection.
                    var nextItem = _integrationServerViewModels.Source[nextItemIndex];
                    if(nextItem != null)
                    {
                        SelectedIntegrationServerViewModel = _integrationServerViewModels[nextItem];
                    }
                }

                NotifyOfPropertyChange(() => IntegrationServerCollectionViewModels);
            }
            catch (Exception ex)
            {
                _log.Error("Unable to remove integration server. Details: {0}", ex.Message);
            }
        }

        private bool CanClick
        {
            get { return true; }
        }

        #endregion // Private CMD Methods
    }
}
