/*
 * Caliburn.Micro screen contract for an account with a read-only type, an editable name, and save
 * and delete actions.
 */
namespace Seagull.IntegrationUI.CloudStorage.ViewModels
{
    using Caliburn.Micro;

    internal interface IAccountViewModel : IScreen
    {
        string AccountType { get; }

        string AccountName { get; set; }

        void SaveAccount();

        void DeleteAccount();
    }
}
