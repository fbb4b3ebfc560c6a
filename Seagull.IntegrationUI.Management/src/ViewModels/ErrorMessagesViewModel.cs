namespace Seagull.IntegrationUI.Management.ViewModels
{
    using System.Windows;
    using Caliburn.Micro;
    using Ninject;

    using Seagull.IntegrationUI.Management.Properties;
    using Seagull.Wpf.Mvvm.Services;

    /// <summary>
    /// Integration Error Messages view model
    /// </summary>
    public class ErrorMessagesViewModel : Screen
    {
        #region Fields

        private readonly IWindowManager _windowManager;
        private readonly IEventAggregator _eventAggregator;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorMessagesViewModel"/> class.
        /// </summary>
        [Inject]
        public ErrorMessagesViewModel()
        {
            // initialize the properties.
            this._windowManager = IoC.Get<IWindowManager>();
            this._eventAggregator = IoC.Get<IEventAggregator>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the last error message.
        /// </summary>
        /// <value>
        /// The last error message.
        /// </value>
        public string LastErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the Integration file name.
        /// </summary>
        /// <value>
        /// The integration file name.
        /// </value>
        public string Name { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <returns>Boolean response value.</returns>
        public bool? ShowDialog()
        {
            // Name is only read here, so it must be set before the dialog opens or the title shows
            // an empty name.
            this.DisplayName = string.Format(Properties.Resources.ErrorMessagesDialogTitle, this.Name);

            var windowSettings = new System.Collections.Generic.Dictionary<string, object>();
            // These keys are applied to the created window, so a name that does not match a window
            // property has no effect on it.
            windowSettings.Add("ShowInTaskbar", false);
            // FindResource throws if no application resource has this key, so the dialog cannot
            // open without the DialogWindowStyle resource.
            windowSettings.Add("Style", Application.Current.FindResource("DialogWindowStyle"));

            // This blocks until the window closes and returns the dialog result, which is null
            // when the window closes without one.
            bool? result = this._windowManager.ShowDialog(this, null, windowSettings);

            return result;
        }

        /// <summary>
        /// Copies the content of Error messages to clipboard.
        /// </summary>
        public void Copy()
        {
            // Clipboard.SetText throws on a null string, so LastErrorMessage must be set before
            // Copy is invoked.
            System.Windows.Clipboard.SetText(this.LastErrorMessage);
        }

        #endregion
    }
}
