/*
 * Backs a modal dialog that shows LastErrorMessage and copies it to the clipboard. It also keeps
 * the text-wrap choice in the application's user settings.
 */
using Caliburn.Micro;
using Ninject;
using Seagull.IntegrationUI.Messaging.Properties;
using System.Collections.Generic;
using System.Windows;

namespace Seagull.IntegrationUI.Messaging.ViewModels
{
    public class ErrorMessagesViewModel : Screen
    {
        private readonly IWindowManager _windowManager;
        private readonly IEventAggregator _eventAggregator;
        private bool _wrapMessageText = true;

        /// <summary>
        /// Marked for Ninject injection but takes no parameters. The window manager and event
        /// aggregator are pulled from Caliburn's IoC instead.
        /// </summary>
        [Inject]
        public ErrorMessagesViewModel()
        {
            _windowManager = IoC.Get<IWindowManager>();
            _eventAggregator = IoC.Get<IEventAggregator>();
            this.DisplayName = Seagull.IntegrationUI.Messaging.Properties.Resources.Message;

            // Going through the property rather than the field raises a change notification and
            // writes the loaded value back to the setting.
            this.WrapText = Seagull.IntegrationUI.Messaging.Properties.Settings.Default.ErrorMessagesDialog_WrapText;
        }

        public string LastErrorMessage { get; set; }

        public string Name { get; set; }

        public bool WrapText
        {
            get
            {
                return _wrapMessageText;
            }
            set
            {
                _wrapMessageText = value;
                NotifyOfPropertyChange(() => WrapText);


                // Each change is mirrored into Settings.Default, so a later instance in the same
                // process starts with the last choice.
                Seagull.IntegrationUI.Messaging.Properties.Settings.Default.ErrorMessagesDialog_WrapText = _wrapMessageText;
            }
        }


        public bool? ShowDialog()
        {
            IDictionary<string, object> settings = new Dictionary<string, object>();
            settings.Add("ShowInTaskbar", false);
            // FindResource throws if DialogWindowStyle is not found in the application resources.
            settings.Add("Style", Application.Current.FindResource("DialogWindowStyle"));

            return _windowManager.ShowDialog(this, null, settings);
        }

        public void Copy()
        {
            // Clipboard.SetText throws on null, so LastErrorMessage must be set before Copy runs.
            System.Windows.Clipboard.SetText(LastErrorMessage);
        }
    }
}
