/*
 * Backs the options dialog for removing old messages. The flag and day count are loaded from user
 * settings when the view model is built and are edited through change-notifying properties.
 */
using Caliburn.Micro;
using Seagull.IntegrationUI.Messaging.Properties;
using System.Collections.Generic;
using System.Windows;

namespace Seagull.IntegrationUI.Messaging.ViewModels
{
    public class MessagesOptionsViewModel : Screen
    {
        private readonly IWindowManager _windowManager;
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Both fields take the settings as they stand at construction. Later edits stay in these
        /// fields, because nothing in this class writes them back to Settings.
        /// </summary>
        private bool _removeOldMessages = Settings.Default.MessagesOptions_RemoveOldMessagesFlag;

        private int _days = Settings.Default.MessagesOptions_NumberOfDays;

        public MessagesOptionsViewModel()
        {
            _windowManager = IoC.Get<IWindowManager>();
            _eventAggregator = IoC.Get<IEventAggregator>();
        }

        public bool RemoveOldMessages
        {
            get
            {
                return _removeOldMessages;
            }
            set
            {
                _removeOldMessages = value;
                NotifyOfPropertyChange(() => RemoveOldMessages);
            }
        }

        /// <summary>
        /// Any int is accepted; no range is enforced here.
        /// </summary>
        public int Days
        {
            get
            {
                return _days;
            }
            set
            {
                _days = value;
                NotifyOfPropertyChange(() => Days);
            }
        }

        public bool? ShowDialog()
        {
            // The title is assigned each time the dialog is shown, not in the constructor.
            this.DisplayName = Resources.MessageOptions;

            IDictionary<string, object> settings = new Dictionary<string, object>();
            settings.Add("ShowInTaskbar", false);
            settings.Add("Style", Application.Current.FindResource("DialogWindowStyle"));

            return _windowManager.ShowDialog(this, null, settings);
        }
    }
}
