/*
 * Wraps a MessagesViewModel as a Caliburn.Micro screen and shows it in a modal window through the
 * window manager resolved from IoC.
 */
using Caliburn.Micro;
using System.Collections.Generic;
using System.Windows;

namespace Seagull.IntegrationUI.Messaging.ViewModels
{
    public class HistoryMessagesDialogViewModel : Screen
    {
        private MessagesViewModel _messagesViewModel;


        public HistoryMessagesDialogViewModel(MessagesViewModel messagesViewModel)
        {
            MessagesViewModel = messagesViewModel;
        }
        

        #region Properties
        
        public MessagesViewModel MessagesViewModel
        {
            get { return _messagesViewModel; }
            set
            {
                _messagesViewModel = value;
                // Raising the change lets a bound view pick up a replaced MessagesViewModel.
                NotifyOfPropertyChange(()=>MessagesViewModel);
            }
        }

        #endregion

        #region Methods

        public bool? ShowDialog()
        {
            DisplayName = "Integration Messages";

            var settings = new Dictionary<string, object>();
            // These settings are applied to the created window: it stays out of the taskbar and
            // takes the DialogWindowStyle resource, which must exist because FindResource throws
            // on a missing key.
            settings.Add("ShowInTaskbar", false);
            settings.Add("Style", Application.Current.FindResource("DialogWindowStyle"));

            var wm = IoC.Get<IWindowManager>();
            // Blocks until the dialog closes and returns its result.
            return wm.ShowDialog(this, null, settings);
        }
        

        #endregion
    }
}
