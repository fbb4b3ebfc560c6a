/*
 * Screen that shows ErrorText and, while active, publishes a GetStorageAccountsMessage every five
 * seconds, starting at once, so that the accounts are requested again; deactivation disposes the
 * timer and stops the requests.
 */
using System.Threading;
using System.Linq.Expressions;
using Caliburn.Micro;
using Seagull.IntegrationUI.CloudStorage.Messages;

namespace Seagull.IntegrationUI.CloudStorage.ViewModels
{
    /// <summary>
    /// Standard Error View Model.
    /// </summary>
    public class ErrorViewModel : Screen
    {
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Ticks run on a thread-pool thread, so Publish is called off the UI thread.
        /// </summary>
        private System.Threading.Timer _updateViewTimer;

        string _errorText = string.Empty;

        #region constructor

        /// <summary>
        /// This the standard constructor. 
        /// </summary>
        public ErrorViewModel()
        {
            // Resolved once from the IoC container at construction and reused for every tick.
            _eventAggregator = IoC.Get<IEventAggregator>();
        }

        #endregion

        #region properties


        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                _errorText = value;
                NotifyOfPropertyChange(() => this.ErrorText);
            }
        }
        #endregion

        #region actions

        protected override void OnActivate()
        {
            // start a 5 sec timer to update the view
            _updateViewTimer = new System.Threading.Timer(UpdateView, null, 0, 5000);
            base.OnActivate();
        }

        /// <summary>
        /// Disposing the timer stops further ticks, and the null reset lets a later activation
        /// create a fresh one.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            if (_updateViewTimer != null)
            {
                _updateViewTimer.Dispose();
                _updateViewTimer = null;
            }
            base.OnDeactivate(close);
        }

        private void UpdateView(object state)
        {
            if (_eventAggregator != null)
            {
                _eventAggregator.Publish(new GetStorageAccountsMessage());
            }
        }
        #endregion
    }
}
