namespace Seagull.IntegrationUI.CloudStorage.Messages
{
    /// <summary>
    /// Defines a message to request storage accounts from BarTender Server Accounts administration file.
    /// </summary>
    public class GetStorageAccountsMessage
    {
    }
}
