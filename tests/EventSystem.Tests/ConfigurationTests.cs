using System.Text;
using EventSystem.Configuration;
using EventSystem.Router;
using EventSystem.Utility;
using Xunit;

namespace EventSystem.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void CategoryIdIsTranslatedFromTheMessagesAssembly()
        {
            EventConfiguration configuration = new EventConfiguration();
            configuration.MessagesPath = RouterTests.Messages.Location;

            Assert.Equal("Network", configuration.TranslateMessageResource("Net"));
        }

        [Fact]
        public void EventParametersAreTheContextTheRouterSubstitutes()
        {
            EventParameters parameters = new EventParameters();
            parameters.Set("Server.Name", "S9");
            parameters.Set("Server.Port", "25");
            EventRouter router = RouterTests.NewRouter();
            EventData received = null;
            router.OnEventReceived += (sender, args) => received = args.EventData;
            router.Event(100, Encoding.UTF8.GetBytes(parameters.GetXml()));
            router.Shutdown();

            Assert.Equal("Server S9 is down", received.Message);
            Assert.Equal("25", received.GetProperty("Server.Port"));
        }
    }
}
