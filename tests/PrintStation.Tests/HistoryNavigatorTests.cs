using PrintStation.Controls.HistoryNavigator;
using PrintStation.Controls.HistoryNavigator.Helpers;
using Xunit;

namespace PrintStation.Tests
{
    // The converters (IValueConverter) and the HistoryNavigator UserControl need PresentationFramework, which Mono lacks;
    // the home item is the part of the navigator that loads without it.
    public class HistoryNavigatorTests
    {
        private class PageItem : IHistoryItem
        {
            public bool AreEqual(IHistoryItem toCompare) { return ReferenceEquals(this, toCompare); }
            public bool AllowToNavigateToHere(IHistoryItem originHistoryItem) { return true; }
            public bool AllowNavigationFromHere(IHistoryItem destinationHistoryItem) { return true; }
            public bool Validate() { return true; }
        }

        [Fact]
        public void AnyHomeItemIsHomeAndNoPageIs()
        {
            var home = new HomeHistoryItem();
            Assert.True(home.AreEqual(new HomeHistoryItem()));
            Assert.False(home.AreEqual(new PageItem()));
            Assert.False(home.AreEqual(null));
            Assert.True(home.Validate());
        }
    }
}
