namespace PrintStation.Controls.HistoryNavigator
{
    /// <summary>
    /// Most calls go to the current item; AllowToNavigateToHere and Validate go to stacked entries
    /// before Back or Forward.
    /// </summary>
    public interface IHistoryItem
    {
        bool AreEqual(IHistoryItem toCompare);
        bool AllowToNavigateToHere(IHistoryItem originHistoryItem);
        bool AllowNavigationFromHere(IHistoryItem destinationHistoryItem);
        bool Validate();
    }
}
