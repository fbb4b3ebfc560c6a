namespace Seagull.IntegrationUI.Management.Models.Interfaces
{
    /// <summary>
    /// Marks the model collections (servers, files, integrations, actions) that the collection view
    /// models show.
    /// </summary>
    public interface IModelCollection
    {
    }
}
