/*
 * Navigating's event data; a handler setting Cancel stops the move.
 */
namespace PrintStation.Controls.HistoryNavigator.Helpers
{
    public class HistoryCancelEventArgs : HistoryEventArgs
    {
        public bool Cancel { get; set; }
    }

}
