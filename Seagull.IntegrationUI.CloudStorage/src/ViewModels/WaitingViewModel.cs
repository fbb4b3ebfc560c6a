/*
 * Screen with no members of its own; only the base Screen behaviour applies.
 */
using Caliburn.Micro;
 
namespace Seagull.IntegrationUI.CloudStorage.ViewModels
{
    public class WaitingViewModel : Screen 
    {
        public WaitingViewModel()
        {
        }
    }
}
