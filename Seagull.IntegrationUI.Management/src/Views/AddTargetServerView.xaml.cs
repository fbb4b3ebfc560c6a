/*
 * Code-behind for a dialog that checks the target server the user typed and, if it is valid,
 * stores it on the view model and closes with DialogResult true. In host-name mode, the name is
 * resolved through DNS. In IP mode, the IP box's own validation decides. Each failure shows a
 * notification when one is available and returns, leaving the dialog open.
 */
using System;
using System.Windows;
using System.Net;

using Ninject;
using Caliburn.Micro;

using Seagull.Wpf.Mvvm.Services;
namespace Seagull.IntegrationUI.Management.Views
{

    public partial class AddTargetServerView : Window
    {
        #region Members

        private readonly INotification _notification;

        #endregion

        #region Constructors

        [Inject]       
        public AddTargetServerView()
        {
            InitializeComponent();

            // The notification service is resolved from the Caliburn.Micro IoC container. Every
            // use below checks it for null, so if the service is missing, the failure messages are
            // simply not shown.
            _notification = IoC.Get<INotification>();           
        }
      
        #endregion

        #region EventHandlers

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            String target = string.Empty;

            if (HostNameRadioButton.IsChecked == true)
            {
                if (string.IsNullOrWhiteSpace(this.HostNameTextEdit.Text))
                {
                    if (_notification != null)
                    {
                        this._notification.Notify(Properties.Resources.Deployment_HostName_Empty);
                    }

                    return;
                }

                target = this.HostNameTextEdit.Text;

                try
                {
                    Wpf.BusyCursor.Wait();
                    // The lookup is synchronous and runs on the UI thread. Any exception from it,
                    // such as an unknown name, is reported as an invalid host.
                    IPHostEntry hostEntry = Dns.GetHostEntry(target);
                    if (hostEntry != null && !string.IsNullOrWhiteSpace(hostEntry.HostName))
                    {
                        // The resolved name replaces the typed text only when it is not blank.
                        // Otherwise, the typed text is kept.
                        target = hostEntry.HostName;
                    }
                }
                catch (Exception)
                {
                    if (this._notification != null)
                    {
                        this._notification.Notify(Properties.Resources.Deployment_Host_Invalid);
                    }
                    return;
                }
            }
            else
            {
                // The validation error is checked before emptiness, so a box holding an invalid
                // address gets the invalid-address message.
                if (HostIPAddressTextEdit.HasValidationError)
                {
                    if (this._notification != null)
                    {
                        this._notification.Notify(Properties.Resources.Deployment_HostIPAddress_Invalid);
                    }
                    return;
                }
                else if (string.IsNullOrWhiteSpace(this.HostIPAddressTextEdit.Text))
                {
                    if (this._notification != null)
                    {
                        this._notification.Notify(Properties.Resources.Deployment_HostIPAddress_Empty);
                    }
                    return;
                }

                target = this.HostIPAddressTextEdit.Text;
            }

            if (string.IsNullOrWhiteSpace(target))
            {
                if (this._notification != null)
                {
                    this._notification.Notify(Properties.Resources.Deployment_Host_Invalid);
                }
                return;
            }

            // If DataContext is not an AddTargetServerViewModel, the dialog still closes with
            // true, but no target is stored.
            var viewModel = this.DataContext as ViewModels.AddTargetServerViewModel;

            if (viewModel != null)
            {
                viewModel.TargetServer = target;
            }

            this.DialogResult = true;
        }

        private void HostNameRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Clears any error left on the IP box when host-name mode is chosen.
            this.HostIPAddressTextEdit.ClearError();
        }

        #endregion
    }
}
