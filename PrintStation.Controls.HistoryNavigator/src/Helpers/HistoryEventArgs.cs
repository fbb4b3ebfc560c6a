/*
 * Event data naming the item navigated to and the item that was left.
 */
using System;

namespace PrintStation.Controls.HistoryNavigator.Helpers
{
    public class HistoryEventArgs : EventArgs
    {
        public IHistoryItem CurrentNavigationItem { get; set; }
        public IHistoryItem LastViewedNavigationItem { get; set; }
    }
}
