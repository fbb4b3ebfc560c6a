namespace Seagull.IntegrationUI.CloudStorage.Model
{
    /// <summary>
    /// Handles the completion of a storage accounts request.
    /// </summary>
    public delegate void GetStorageAccountsOnFinishEventHandler(object sender,
                                                              GetStorageAccountsEventArgs e);
}
