using Caliburn.Micro;
using System.Collections.Generic;
using System.Windows;

namespace Seagull.IntegrationUI.Messaging.ViewModels
{
    /// <summary>
    /// The live output messages of one integration in a dialog of their own.
    /// </summary>
    public class OutputMessagesDialogViewModel : Screen
    {
        public OutputMessagesDialogViewModel(MessagesViewModel messagesViewModel)
        {
            MessagesViewModel = messagesViewModel;
        }

        public MessagesViewModel MessagesViewModel { get; private set; }

        public bool? ShowDialog()
        {
            DisplayName = Properties.Resources.Title_OutputMessages;

            var settings = new Dictionary<string, object>();
            settings.Add("ShowInTaskbar", false);
            settings.Add("Style", Application.Current.FindResource("DialogWindowStyle"));

            return IoC.Get<IWindowManager>().ShowDialog(this, null, settings);
        }
    }
}
