using Seagull.Wpf.Controls;
using Xunit;

namespace Wpf.Tests
{
    public class NotificationPanelTypeTests
    {
        [Fact]
        public void TheTypeChoosesThePanelAndItsLinks()
        {
            var type = NotificationPanelType.IsError | NotificationPanelType.DisplayHyperlinks;
            Assert.Equal("ErrorPanel", NotificationPanelKind.PanelFor(type));
            Assert.True(NotificationPanelKind.ShowsHyperlinks(type));

            Assert.Equal("WarningPanel", NotificationPanelKind.PanelFor(NotificationPanelType.IsWarning));
            Assert.Equal("WarningLightPanel", NotificationPanelKind.PanelFor(NotificationPanelType.WarningLight));
            Assert.Equal("InformationPanel", NotificationPanelKind.PanelFor(NotificationPanelType.Information));
            Assert.Equal("ProcessingPanel", NotificationPanelKind.PanelFor(NotificationPanelType.Processing));
            Assert.False(NotificationPanelKind.ShowsHyperlinks(NotificationPanelType.Warning));
            Assert.Null(NotificationPanelKind.PanelFor(NotificationPanelType.None));
        }
    }
}
