using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using DevExpress.Xpf.Grid;
using Ninject;
using Seagull.Framework.Utility;
using Seagull.IntegrationUI.Messaging.ViewModels.Messages;

namespace Seagull.IntegrationUI.Messaging.Views.Messages
{
    public partial class DetailView : UserControl, IHandle<GridMoveToFirstRowMessage>
    {
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Written by the setter but never read; the getter always returns false.
        /// </summary>
        private bool _contextMenuEnable;

        [Inject]
        public DetailView(IEventAggregator eventAggregator)
        {
            InitializeComponent();
            _eventAggregator = eventAggregator;
            // Subscribing lets this view receive GridMoveToFirstRowMessage from the event
            // aggregator.
            _eventAggregator.Subscribe(this);
        }

        /// <summary>
        /// Gets or sets the context menu.
        /// </summary>
        /// <value>The context menu.</value>
        public bool contextMenuEnable
        {
            get { return false; }
            set { _contextMenuEnable = value; }
        }

        /// <summary>
        /// Handles messages.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Handle(GridMoveToFirstRowMessage message)
        {
            // A null IsChecked counts as off, so the grid is moved only when auto navigation is
            // explicitly on.
            if (_autoNavigationButton.IsChecked != null)
            {
                if (_autoNavigationButton.IsChecked.Value)
                {
                    // Clears the focused row first so focus does not hold the view away from the
                    // top when TopRowIndex is reset.
                    _tasksLogGridTableView.FocusedRowHandle = int.MinValue;
                    _tasksLogGridTableView.TopRowIndex = 0;
                }
            }
        }

        /// <summary>
        /// The search box's text (bound to SearchText) filters the messages once the box raises its search.
        /// </summary>
        private void OnSearchTextBox_Search(object sender, RoutedEventArgs e)
        {
            ((ViewModels.MessagesViewModel)DataContext).SearchMessages();
        }
    }
}
