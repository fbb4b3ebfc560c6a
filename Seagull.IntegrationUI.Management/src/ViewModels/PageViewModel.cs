using Caliburn.Micro;

namespace Seagull.IntegrationUI.Management.ViewModels
{
    /// <summary>
    /// A dashboard page that shows one content view model at a time.
    /// </summary>
    public class PageViewModel : Screen
    {
        private IScreen _contentViewModel;

        public IScreen ContentViewModel
        {
            get { return _contentViewModel; }
            set
            {
                _contentViewModel = value;
                NotifyOfPropertyChange(() => ContentViewModel);
            }
        }
    }
}
