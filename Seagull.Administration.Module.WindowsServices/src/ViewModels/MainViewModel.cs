using Caliburn.Micro;
using Ninject;
using Seagull.Administration.Interfaces;
using Seagull.Administration.Module.WindowsServices.Properties;
using Seagull.Framework.Utility;
using Seagull.Security;

namespace Seagull.Administration.Module.WindowsServices.ViewModels
{
    /// <summary>Defines the view model for the Windows services main view.
    /// </summary>
    public class MainViewModel : AdministrationModuleScreen<MainViewModel>
    {
        #region variables

        private readonly WindowsServiceControllerViewModel _integrationServiceControllerViewModel;
        private readonly WindowsServiceControllerViewModel _printSchedulerServiceControllerViewModel;
        private readonly WindowsServiceControllerViewModel _systemServiceControllerViewModel;
        private readonly WindowsServiceControllerViewModel _printerMaestroServiceControllerViewModel;
        private readonly WindowsServiceControllerViewModel _printSpoolerServiceControllerViewModel;
        private readonly WindowsServiceControllerViewModel _licenseServerServiceControllerViewModel;

        #endregion

        #region creator

        /// <summary>Creates an instance of <see cref="MainViewModel"/>.
        /// </summary>
        [Inject]
        public MainViewModel()
        {
            // Marks the page as still initializing while the child service view models are built;
            // it is cleared at the end of the constructor.
            InitializationInProgress = true;

            // The first argument is the Windows service name used to find the service, so it must
            // match the installed service name exactly; the title and description are only display
            // text.
            _integrationServiceControllerViewModel = CreateServiceControlViewModel(
                "BarTender Integration Service",
                Resources.ServiceTitle_IntegrationService,
                Resources.ServiceDescription_IntegrationService);

            _printSchedulerServiceControllerViewModel = CreateServiceControlViewModel(
                "BarTender Print Scheduler",
                Resources.ServiceTitle_PrintScheduler,
                Resources.ServiceDescription_PrintScheduler);

            _systemServiceControllerViewModel = CreateServiceControlViewModel(
                "BarTender System Service",
                Resources.ServiceTitle_SystemService,
                Resources.ServiceDescription_SystemService);

            _printerMaestroServiceControllerViewModel = CreateServiceControlViewModel(
                "Printer Maestro",
                Resources.ServiceTitle_Maestro,
                Resources.ServiceDescription_Maestro);

            _printSpoolerServiceControllerViewModel = CreateServiceControlViewModel(
                "Spooler",
                Resources.ServiceTitle_PrintSpooler,
                Resources.ServiceDescription_PrintSpooler);

            _licenseServerServiceControllerViewModel = CreateServiceControlViewModel(
                "Seagull License Server",
                Resources.ServiceTitle_LicenseServer,
                Resources.ServiceDescription_LicenseServer);

            DisplayName = Resources.ModuleTitle;
            Category = AdministrationModuleCategories.WindowsServicesCategory;
            PageId = "Services";
            // The leading zeros make this page sort before other pages whose keys compare higher
            // as strings.
            SortKey = "000 Service";
            IsRoot = true;
            HelpPath = GetHelpPath();
            // The topic name must exist inside the help file returned by GetHelpPath.
            HelpKeyword = "Services.html";
            InitializationInProgress = false;
        }
        #endregion

        #region MainViewModel Members

        /// <summary>Gets the view model for the Integration Service control.
        /// </summary>
        public IScreen IntegrationServiceControllerViewModel
        {
            get { return _integrationServiceControllerViewModel; }
        }

        /// <summary>Gets the view model for the Print Scheduler service control.
        /// </summary>
        public IScreen PrintSchedulerServiceControllerViewModel
        {
            get { return _printSchedulerServiceControllerViewModel; }
        }

        /// <summary>Gets the view model for the System Service service control.
        /// </summary>
        public IScreen SystemServiceControllerViewModel
        {
            get { return _systemServiceControllerViewModel; }
        }

        /// <summary>Gets the view model for the Printer Maestro service control.
        /// </summary>
        public IScreen PrinterMaestroServiceControllerViewModel
        {
            get { return _printerMaestroServiceControllerViewModel; }
        }

        /// <summary> Gets the view model for the Seagull Print Spooler service control.
        /// </summary>
        public IScreen PrintSpoolerServiceControllerViewModel
        {
            get { return _printSpoolerServiceControllerViewModel; }
        }

        /// <summary> Gets the view model for the Seagull License Server service control.
        /// </summary>
        public IScreen LicenseServerServiceControllerViewModel
        {
            get { return _licenseServerServiceControllerViewModel; }
        }

        /// <summary>
        /// Nothing is loaded at module init; each service view model gets its state once it is
        /// activated.
        /// </summary>
        protected override void OnInitModule()
        {
        }

        protected override void OnContextChanged()
        {
            // The supported editions are recomputed on every context change, before the base
            // handler runs, so the base class sees the current editions.
            Editions = Licensing.SupportedEditionsForFeature(Licensing.SecurityFeature.FundamentalPrintFunctions);

            base.OnContextChanged();
        }

        #endregion // MainViewModel Members
        /// <summary>
        /// There is nothing to persist, because service actions take effect at once.
        /// </summary>
        protected override void OnSave()
        {
            
        }

        #region private methods

        /// <summary>
        /// Builds one service control view model and attaches it to this screen as conductor, so
        /// every service row shares the page's lifecycle.
        /// </summary>
        private WindowsServiceControllerViewModel
            CreateServiceControlViewModel(string serviceName, string serviceTitle, string serviceDescription)
        {
            WindowsServiceControllerViewModel viewModel = new WindowsServiceControllerViewModel(serviceName,
                serviceTitle, serviceDescription);
            // Conducting each child with this screen ties its activation and deactivation to this
            // page, so status monitoring follows the page's lifecycle.
            viewModel.ConductWith(this);
            return viewModel;
        }
        #endregion

        private string GetHelpPath()
        {
            // The path is relative and is resolved to the localized copy of the help file.
            return HelpUtility.GetLocalizedHelpFilePath(@"Help\AdminConsole.chm");
        }
    }
}
