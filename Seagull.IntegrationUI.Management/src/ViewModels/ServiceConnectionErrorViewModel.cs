namespace Seagull.IntegrationUI.Management.ViewModels
{
    /// <summary>
    /// Page shown when the service connection fails.
    /// </summary>
    public class ServiceConnectionErrorViewModel
        : Caliburn.Micro.Screen, Interfaces.IPage<PageIdentifiers>
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the ServiceConnectionErrorViewModel class.
        /// </summary>
        [Ninject.Inject]
        public ServiceConnectionErrorViewModel()
            : base()
        {
        }
        #endregion

        #region Interface Implementation
        /// <summary>
        /// Gets the identifier for this page.
        /// </summary>
        public PageIdentifiers ID
        {
            get
            {
                // Fixed identifier that the page navigation uses to select this page when no
                // service is reachable.
                return PageIdentifiers.NoService;
            }
        }
        #endregion
    }
}
