/*
 * Default home entry: any HomeHistoryItem counts as equal, and it never refuses navigation or
 * validation, so Home and null stack entries resolve to it without checks failing.
 */
namespace PrintStation.Controls.HistoryNavigator.Helpers
{
    public class HomeHistoryItem : IHistoryItem
    {
        public bool AreEqual(IHistoryItem toCompare)
        {
            return toCompare is HomeHistoryItem;
        }
        public bool AllowToNavigateToHere(IHistoryItem originHistoryItem)
        {
            return true;
        }
        public bool AllowNavigationFromHere(IHistoryItem destinationHistoryItem)
        {
            return true;
        }
        public bool Validate()
        {
            return true;
        }
    }
}
