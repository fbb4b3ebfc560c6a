namespace Seagull.IntegrationUI.Management.ViewModels.Interfaces
{
    using Seagull.IntegrationUI.Management.Models.Interfaces;

    /// <summary>
    /// A view model that shows a model collection.
    /// </summary>
    public interface ICollectionViewModel
    {
        IModelCollection ModelCollection { get; set; }
    }

    /// <summary>
    /// A dashboard page, known by its identifier.
    /// </summary>
    public interface IPage<T>
    {
        T ID { get; }
    }

    /// <summary>
    /// A dialog with a help topic.
    /// </summary>
    public interface IHelpIndexProvider
    {
        string HelpIndex { get; }

        void DoHelp();
    }
}
