namespace Seagull.IntegrationUI.Management.ViewModels
{
    /// <summary>
    /// Shown on the servers page while no server has integration files.
    /// </summary>
    public class NoIntegrationsViewModel : Caliburn.Micro.Screen, Interfaces.IPage<PageIdentifiers>
    {
        public PageIdentifiers ID
        {
            get { return PageIdentifiers.NoIntegrations; }
        }
    }
}
